using Lanmeno.Beltaro.Common.Sdk.Extensions;

namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
    /// <summary>
    /// Represents a service.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the folder ID.
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the web-qualified path.
        /// </summary>
        public string WebQualifiedPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the service provider.
        /// </summary>
        /// <value>
        /// The name of the service provider.
        /// </value>
        public string ProviderName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this service is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this service is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this service is running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this service is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>
        /// The events.
        /// </value>
        public Event[] Events { get; set; }
    }
}
