using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Represents a project. Many projects make up a solution.
    /// </summary>
    [Serializable]
    public class ProjectDescriptor
    {
        /// <summary>
        /// Gets or sets the name of the project
        /// </summary>
        public string Name { get; set; }
    }
}
