using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Represents a folder in a code project
    /// </summary>
    [Serializable]
    public class FolderDescriptor
    {
        /// <summary>
        /// Gets or sets the ID of the folder
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the parent folder ID of the folder
        /// </summary>
        public string FolderID { get; set; }

        /// <summary>
        /// Gets or sets the name of the folder
        /// </summary>
        public string Name { get; set; }
    }
}
