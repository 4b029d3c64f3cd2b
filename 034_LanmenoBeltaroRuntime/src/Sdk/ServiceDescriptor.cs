using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Represents a service in a code project
    /// </summary>
    [Serializable]
    public class ServiceDescriptor
    {
        /// <summary>
        /// Gets or sets the ID of the service
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the folder ID of the service
        /// </summary>
        public string FolderID { get; set; }

        /// <summary>
        /// Gets or sets the name of the service
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the service type of the service
        /// </summary>
        public string ServiceTypeName { get; set; }

        /// <summary>
        /// Gets or sets the compiled name of the service
        /// </summary>
        public string CompiledName { get; set; }

        /// <summary>
        /// Gets or sets the events which the service raises
        /// </summary>
        public EventDescriptor[] Events { get; set; }
    }
}
