using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Provides access to information about a service. This is an abstract data source that depends on the actual implementation class.
    /// </summary>
    public interface IServiceContext : IRunContext
    {
        /// <summary>
        /// This event is fired whenever an event needs to be logged about the service.
        /// </summary>
        event ServiceLogEvent LogEvent;

        /// <summary>
        /// The plugin's service context.
        /// </summary>
        Plugin.Common.IServiceContext PluginContext { get; }
        
        /// <summary>
        /// Tells the service context to log the given item.
        /// </summary>
        void Log(ServiceLogType logType, string qualifiedPath, params object[] data);

        /// <summary>
        /// Lets a service get at process-level logging and function contexts through this service
        /// context.
        /// </summary>
        IProcessContext GetProcessContext();
    }
}
