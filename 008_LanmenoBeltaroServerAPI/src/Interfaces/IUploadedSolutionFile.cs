using System;
using System.IO;

namespace Lanmeno.Beltaro.Server.API.Interfaces
{
    /// <summary>
    /// A wrapper for an file included in a upload request.
    /// </summary>
    public interface IUploadedSolutionFile
    {
        /// <summary>
        /// The name of the form field corresponding to this file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The filename transmitted by the browser.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Provides access to the uploaded file content as a <see cref="Stream"/>.
        /// </summary>
        /// <remarks>
        /// It is important to note that acquiring the content of the file
        /// multiple times will result in multiple stream instances being
        /// obtained, and the file will be uploaded multiple times.
        /// </remarks>
        Func<Stream> Content { get; }
    }
}
