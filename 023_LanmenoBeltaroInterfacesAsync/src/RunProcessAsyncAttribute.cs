using System;

namespace Lanmeno.Beltaro.Interfaces.Async
{
    /// <summary>
    /// Indicates that a class is used for running a Beltaro process asynchronously.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RunProcessAsyncAttribute : Attribute
    {
        /// <summary>
        /// RunProcessAsyncAttribute constructor.
        /// </summary>
        /// <param name="processReferencePropertyId">The id of a property that is used to set an <see cref="IProcessReference"/>.</param>
        public RunProcessAsyncAttribute(string processReferencePropertyId)
        {
            // The id is stored exactly as given, with no null or empty check, so a wrong or
            // missing id is only noticed when something later looks the property up by it.
            ProcessReferencePropertyId = processReferencePropertyId;
        }

        /// <summary>
        /// Gets the id of a property that is used to set an <see cref="IProcessReference"/>.
        /// </summary>
        public string ProcessReferencePropertyId { get; }
    }
}
