/*
 * Pairs a plugin service context with a process-context factory for the runtime side of a service.
 * Plugin log messages are re-raised as ServiceLogMessage with this context as sender, and Log
 * packs its arguments into ServiceLogOccurred events.
 */
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using IPluginServiceContext = Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    internal sealed class ServiceContext : IServiceContext
    {
        public ServiceContext(PluginServiceContext pluginContext,
            IProcessContextFactory processContextFactory)
        {
            PluginContext = pluginContext;
            ProcessContextFactory = processContextFactory;

            // Subscribed in the constructor so plugin log messages are forwarded from the moment
            // this context exists.
            pluginContext.LogMessage += (_, e) => ServiceLogMessage?.Invoke(this, e);
        }

        public IPluginServiceContext PluginContext { get; }

        public IProcessContextFactory ProcessContextFactory { get; }

        public event System.EventHandler<ServiceLogOccurredEventArgs> ServiceLogOccurred;

        public event System.EventHandler<ComponentLogMessageEventArgs> ServiceLogMessage;

        public void Log(ServiceLogType logType, string qualifiedPath, params object[] data)
        {
            ServiceLogOccurred?.Invoke(this, new ServiceLogOccurredEventArgs(logType, qualifiedPath, data));
        }
    }
}
