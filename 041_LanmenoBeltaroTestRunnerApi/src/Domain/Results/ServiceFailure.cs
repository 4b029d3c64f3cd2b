namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results
{
    /// <summary>
    /// Represents a failure that occurred when starting or stopping a service.
    /// </summary>
    public class ServiceFailure
    {
        /// <summary>
        /// Initializes a new instance of the ServiceFailure class.
        /// </summary>
        /// <param name="qualifiedPath">The qualified path of the service that failed to start or stop</param>
        /// <param name="message">The failure message</param>
        public ServiceFailure(string qualifiedPath, string message)
        {
            this.QualifiedPath = qualifiedPath;
            this.Message = message;
        }

        /// <summary>
        /// Gets the qualified path of the service that failed to start or stop.
        /// </summary>
        public string QualifiedPath { get; }

        /// <summary>
        /// Gets the failure message.
        /// </summary>
        public string Message { get; }
    }
}
