using System.Collections.Generic;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results
{
    /// <summary>
    /// Represents a failure that occurred when setting up or tearing down a test fixture or one of its tests.
    /// </summary>
    public class FixtureFailure
    {
        /// <summary>
        /// Initializes a new instance of the FixtureFailure class.
        /// </summary>
        /// <param name="qualifiedPath">The qualified path of the test element where the failure occurred</param>
        /// <param name="message">The failure message</param>
        public FixtureFailure(string qualifiedPath, string message)
        {
            this.QualifiedPath = qualifiedPath;
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the FixtureFailure class.
        /// </summary>
        /// <param name="qualifiedPath">The qualified path of the test element where the failure occurred</param>
        /// <param name="message">The failure message</param>
        /// <param name="serviceFailures">Service failures that occurred as a result of this failure</param>
        public FixtureFailure(string qualifiedPath, string message, IEnumerable<ServiceFailure> serviceFailures) : this(qualifiedPath, message)
        {
            // Replaces the default empty list; passing null makes ServiceFailures null.
            this.ServiceFailures = serviceFailures;
        }

        /// <summary>
        /// Gets the qualified path of the test element where the failure occurred.
        /// </summary>
        public string QualifiedPath { get; }

        /// <summary>
        /// Gets the failure message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the service failures that occurred as a result of this failure.
        /// </summary>
        public IEnumerable<ServiceFailure> ServiceFailures { get; } = new List<ServiceFailure>();
    }
}
