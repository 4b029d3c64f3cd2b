using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using IPluginServiceContext = Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    /// <summary>
    /// Creates the runtime contexts and re-raises their creation events from one place, so a host
    /// subscribes here rather than on each factory.
    /// </summary>
    public sealed class ContextManager
    {
        /// <summary>
        /// Each call returns a new factory whose creations are reported through this manager's
        /// ProcessContextCreated event.
        /// </summary>
        public IProcessContextFactory GetProcessContextFactory()
        {
            var processContextFactory = new ProcessContextFactory();
            // The sender is replaced with this manager, so subscribers never see the private
            // factory instance.
            processContextFactory.ProcessContextCreated += (_, e) => ProcessContextCreated?.Invoke(this, e);
            return processContextFactory;
        }

        public IServiceContext GetServiceContext(IPluginServiceContext pluginContext)
        {
            // The cast only succeeds for contexts built by PluginServiceContextFactory; any other
            // IServiceContext implementation throws InvalidCastException here.
            var context = new ServiceContext((PluginServiceContext)pluginContext, GetProcessContextFactory());
            // Task.CurrentId is null when called outside a running Task, so TaskId may be null.
            ServiceContextCreated?.Invoke(this, new ServiceContextCreatedEventArgs(Task.CurrentId, ((PluginServiceContext)pluginContext).ComponentId, context));
            return context;
        }

        /// <summary>
        /// Service contexts built by this factory are the only kind GetServiceContext accepts.
        /// </summary>
        public IServiceContextFactory GetPluginServiceContextFactory()
        {
            return new PluginServiceContextFactory();
        }

        public event System.EventHandler<ProcessContextCreatedEventArgs> ProcessContextCreated;

        public event System.EventHandler<ServiceContextCreatedEventArgs> ServiceContextCreated;

        private sealed class ProcessContextFactory : IProcessContextFactory
        {
            public event System.EventHandler<ProcessContextCreatedEventArgs> ProcessContextCreated;

            /// <summary>
            /// A null parent starts a new execution with a fresh GUID; a child inherits its
            /// parent's execution ID, so one ID spans the whole tree.
            /// </summary>
            public IProcessContext Create(IProcessContext parentContext)
            {
                // The cast assumes the parent came from this factory; another IProcessContext
                // implementation throws InvalidCastException.
                string executionId = parentContext == null ? System.Guid.NewGuid().ToString() : ((ProcessContext)parentContext).ExecutionId;
                var context = new ProcessContext(executionId, parentContext);
                // Raised after construction, so handlers receive a fully initialised context.
                ProcessContextCreated?.Invoke(this, new ProcessContextCreatedEventArgs(Task.CurrentId, executionId, context));
                return context;
            }
        }

        private sealed class PluginServiceContextFactory : IServiceContextFactory
        {
            public IPluginServiceContext Create(string serviceId, IReadOnlyDictionary<string, object> serviceParameters)
            {
                return new PluginServiceContext(serviceId, serviceParameters);
            }
        }

        /// <summary>
        /// Base class for context creation events
        /// </summary>
        public abstract class ContextCreatedEventArgs : System.EventArgs
        {
            /// <summary>
            /// Class constructor
            /// </summary>
            /// <param name="taskId">The ID of the Task</param>
            protected ContextCreatedEventArgs(int? taskId)
            {
                TaskId = taskId;
            }

            /// <summary>
            /// Gets the ID of the Task in which the context was created
            /// </summary>
            public int? TaskId { get; }
        }

        /// <summary>
        /// Provides data for the ProcessContextCreated event.
        /// </summary>
        public sealed class ProcessContextCreatedEventArgs : ContextCreatedEventArgs
        {
            /// <summary>
            /// Class constructor
            /// </summary>
            /// <param name="taskId">The ID of the Task</param>
            /// <param name="executionId">The Execution ID for the process instance</param>
            /// <param name="newProcessContext">The newly created process context</param>
            public ProcessContextCreatedEventArgs(int? taskId, string executionId, IProcessContext newProcessContext)
                : base(taskId)
            {
                NewProcessContext = newProcessContext;
                ExecutionId = executionId;
            }

            /// <summary>
            /// Gets the created process context.
            /// </summary>
            public IProcessContext NewProcessContext { get; }

            /// <summary>
            /// Gets the execution ID.
            /// </summary>
            public string ExecutionId { get; }
        }

        /// <summary>
        /// Provides data for the ServiceContextCreated event.
        /// </summary>
        public sealed class ServiceContextCreatedEventArgs : ContextCreatedEventArgs
        {
            /// <summary>
            /// Class constructor
            /// </summary>
            /// <param name="taskId">The ID of the Task</param>
            /// <param name="serviceId">The ID of the created service context.</param>
            /// <param name="newServiceContext">The created service context.</param>
            public ServiceContextCreatedEventArgs(int? taskId, string serviceId, IServiceContext newServiceContext)
                : base(taskId)
            {
                ServiceId = serviceId;
                NewServiceContext = newServiceContext;
            }

            /// <summary>
            /// Gets the ID of the created service context.
            /// </summary>
            public string ServiceId { get; }

            /// <summary>
            /// Gets the created service context.
            /// </summary>
            public IServiceContext NewServiceContext { get; }
        }
    }
}
