using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Represents a process in a code project, and also in a solution.
    /// </summary>
    [Serializable]
    public class ProcessDescriptor
    {
        /// <summary>
        /// Gets or sets the ID of the process
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating if the process is exposed as a web service
        /// </summary>
        public bool ExposeAsWebService { get; set; }

        /// <summary>
        /// Gets or sets the folder ID of the process
        /// </summary>
        public string FolderID { get; set; }

        /// <summary>
        /// Gets or sets the name of the process
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the web qualified path of the process
        /// </summary>
        public string WebQualifiedPath { get; set; }

        /// <summary>
        /// Gets or sets the compiled name of the process
        /// </summary>
        public string CompiledName { get; set; }

        /// <summary>
        /// Gets or sets the name of the input type of the process
        /// </summary>
        public string InputTypeName { get; set; }

        /// <summary>
        /// Gets or sets the input parameters of the process
        /// </summary>
        public ParameterDescriptor[] InputParameters { get; set; }

        /// <summary>
        /// Gets or sets the output parameters of the process
        /// </summary>
        public ParameterDescriptor[] OutputParameters { get; set; }
    }
}
