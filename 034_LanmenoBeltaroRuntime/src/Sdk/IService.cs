namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Interface that represents a service that generates process events. This is an abstract interface that relies on the actual implementation class to be loaded into the process (i.e. for Flex plugins, any assemblies containing service implementations need to be loaded into the Flex environment such that their types can be found).
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Gets the ID of the service.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the service context.
        /// </summary>
        IServiceContext Context { get; }

        /// <summary>
        /// Instructs the service to start.
        /// </summary>
        void Start(IServiceContext context);

        /// <summary>
        /// Instructs the service to stop.
        /// </summary>
        void Stop();

        /// <summary>
        /// Indicates whether the service has been started.
        /// </summary>
        bool Started { get; }
    }
}
