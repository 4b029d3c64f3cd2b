using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime;
using IPluginServiceContext = Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext;
using PluginService = Lanmeno.Beltaro.Plugin.Common.IService;
using ServiceEventArgs = Lanmeno.Beltaro.Plugin.Common.ServiceEventArgs;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Runs the processes and services of a compiled solution assembly, with the solution's setting
    /// values overridden by the given settings.
    /// </summary>
    internal sealed class CompiledSolution : ICompiledSolution
    {
        private readonly Assembly assembly;
        private readonly IExecutionContextFactory executionContextFactory;
        private readonly IServiceContextFactory serviceContextFactory;
        private readonly Func<IPluginServiceContext, IServiceContext> createServiceContext;
        private readonly ConcurrentDictionary<string, IService> services = new();
        private object settingValues;

        public CompiledSolution(Assembly assembly, ISettings settings, IExecutionContextFactory executionContextFactory,
            IServiceContextFactory serviceContextFactory, Func<IPluginServiceContext, IServiceContext> createServiceContext)
        {
            this.assembly = assembly;
            this.executionContextFactory = executionContextFactory;
            this.serviceContextFactory = serviceContextFactory;
            this.createServiceContext = createServiceContext;
            UpdateSettings(settings);
        }

        public ProcessOutcome ExecuteProcess(string processId, IReadOnlyDictionary<string, object> parameters, IProcessContextFactory processContextFactory)
        {
            try
            {
                return ProcessOutcome.Success(Run(processId, parameters, processContextFactory.Create(null), processContextFactory, null, null));
            }
            catch (FunctionFailedException failure)
            {
                return ProcessOutcome.Failure(failure.FunctionName, failure.InnerException);
            }
        }

        /// <summary>
        /// Runs a process with its parameters object, made from the given values, and hands back
        /// its result. Any failure is thrown as the failure of a function: the failing function's
        /// own, or the process's where no function failed.
        /// </summary>
        private object Run(string processId, IReadOnlyDictionary<string, object> parameterValues, IProcessContext processContext,
            IProcessContextFactory processContextFactory, IExecutionContext parentContext, string serviceId) =>
            Run(processId, processType => Invoke(processType, CodeNames.CreateParametersMethodName, parameterValues),
                processContext, processContextFactory, parentContext, serviceId);

        private object Run(string processId, Func<Type, object> createParameters, IProcessContext processContext,
            IProcessContextFactory processContextFactory, IExecutionContext parentContext, string serviceId)
        {
            var processType = GetProcessType(processId);
            var fullName = (string)processType.GetField(CodeNames.FullNameFieldName).GetValue(null);
            object parameters;
            try
            {
                parameters = createParameters(processType);
            }
            catch (Exception exception)
            {
                throw new FunctionFailedException(fullName, exception);
            }
            // The metrics read a failed run's input parameters from the parameters object.
            var executionContext = executionContextFactory.Create(processId, serviceId, parameters, parentContext);
            processContext.Log(ProcessLogType.ProcessStart, processId, fullName, () => parameters);
            try
            {
                var runner = new ProcessRunner(settingValues, (calledProcessId, calledParameters, callerContext) =>
                    Run(calledProcessId, _ => calledParameters, processContextFactory.Create(callerContext), processContextFactory, executionContext, serviceId));
                var result = Invoke(processType, CodeNames.ExecuteMethodName, runner, processContext, parameters);
                processContext.Log(ProcessLogType.ProcessReturning, processId, fullName, () => result);
                return result;
            }
            catch (Exception exception)
            {
                // A function's failure names the function; any other error is the process's own.
                var failure = exception as FunctionFailedException ?? new FunctionFailedException(fullName, exception);
                executionContext.Error = failure.InnerException;
                processContext.Log(ProcessLogType.ProcessException, processId, fullName, () => failure.InnerException);
                throw failure;
            }
            finally
            {
                // The metrics logger records a run from the execution context that ends it.
                processContext.Log(ProcessLogType.ProcessEnd, processId, fullName, () => executionContext);
            }
        }

        /// <summary>
        /// Creates the service's plugin object with the values of its properties and starts it in
        /// a service context holding those values; each event the plugin object raises runs the
        /// event's process with the event's data.
        /// </summary>
        public void StartService(string serviceId)
        {
            var serviceType = assembly.GetType(CodeNames.GetServiceClassFullName(serviceId))
                ?? throw new Exception($"Cannot locate service with id [{serviceId}] in the compiled solution.");
            var parameters = (IReadOnlyDictionary<string, object>)Invoke(serviceType, CodeNames.GetParametersMethodName, settingValues);
            var context = createServiceContext(serviceContextFactory.Create(serviceId, parameters));
            var service = new RunningService(this, serviceType, serviceId, context, parameters);
            service.Start();
            services[serviceId] = service;
        }

        public void StopService(string serviceId)
        {
            if (services.TryRemove(serviceId, out var service))
                service.Stop();
        }

        public bool IsServiceRunning(string serviceId) => services.TryGetValue(serviceId, out var service) && service.Started;

        public IProcessInfo GetProcessInfo(string processId)
        {
            var processType = GetProcessType(processId);
            return new ProcessInfo(
                (IReadOnlyDictionary<string, Type>)processType.GetField(CodeNames.ParameterInfoFieldName).GetValue(null),
                (Type)processType.GetField(CodeNames.ResultTypeFieldName).GetValue(null));
        }

        public T GetResource<T>(string key)
        {
            using var stream = assembly.GetManifestResourceStream(key);
            return stream == null ? default : JsonSerializer.Deserialize<T>(stream);
        }

        /// <summary>
        /// Takes each setting's text compiled into the solution or, where given, the value given
        /// for it; replaces the setting references in text values by the referenced settings'
        /// values and sets the settings' properties to them, converted to the settings' types.
        /// </summary>
        public void UpdateSettings(ISettings newSettings)
        {
            var settingsType = assembly.GetType(CodeNames.GetSettingsClassFullName(), true);
            var texts = (IReadOnlyDictionary<string, string>)settingsType.GetField(CodeNames.SettingValuesFieldName).GetValue(null);
            var values = texts.ToDictionary(t => t.Key, t => newSettings.Values.TryGetValue(t.Key, out var value) ? value : t.Value);
            // A reference back to a setting already being resolved is left as literal text.
            object Resolve(object value, ImmutableHashSet<string> resolving) =>
                value is string text
                    ? newSettings.ReferenceReferenceExtractor.ExtractReferences(text).Aggregate(text, (resolved, reference) =>
                        !resolving.Contains(reference.SettingName) && values.TryGetValue(reference.SettingName, out var referenced)
                            ? resolved.Replace(reference.Placeholder, Convert.ToString(Resolve(referenced, resolving.Add(reference.SettingName)), CultureInfo.InvariantCulture))
                            : resolved)
                    : value;

            var settings = Activator.CreateInstance(settingsType);
            foreach (var (name, value) in values)
            {
                var property = settingsType.GetProperty(CodeNames.GetIdentifier(name).TrimStart('@'));
                property.SetValue(settings, ValueConverter.Convert(Resolve(value, ImmutableHashSet.Create(name)), property.PropertyType));
            }
            settingValues = settings;
        }

        private static object Invoke(Type type, string methodName, params object[] arguments) =>
            type.GetMethod(methodName).Invoke(null, BindingFlags.DoNotWrapExceptions, null, arguments, CultureInfo.InvariantCulture);

        private Type GetProcessType(string processId) =>
            assembly.GetType(CodeNames.GetProcessClassFullName(processId))
            ?? throw new Exception($"Cannot locate process with id [{processId}] in the compiled solution.");

        /// <summary>
        /// A started service: its plugin object, created by the service's generated class, and the
        /// service context it logs its start, stop and events to.
        /// </summary>
        private sealed class RunningService(CompiledSolution solution, Type serviceType, string id, IServiceContext context,
            IReadOnlyDictionary<string, object> parameters) : IService
        {
            private readonly IReadOnlyDictionary<string, string> eventProcessIds =
                (IReadOnlyDictionary<string, string>)serviceType.GetField(CodeNames.EventsFieldName).GetValue(null);
            private PluginService service;

            public string Id => id;

            public string Name => (string)serviceType.GetField(CodeNames.FullNameFieldName).GetValue(null);

            public IServiceContext Context => context;

            public bool Started => service?.Started == true;

            public void Start()
            {
                context.Log(ServiceLogType.ServiceStart, id);
                try
                {
                    service = (PluginService)Invoke(serviceType, CodeNames.CreateMethodName, parameters);
                    // The plugin object raises its events through its event of service event arguments.
                    foreach (var serviceEvent in service.GetType().GetEvents().Where(e =>
                        e.EventHandlerType.GetMethod("Invoke").GetParameters() is [_, { ParameterType: var argumentsType }] && argumentsType == typeof(ServiceEventArgs)))
                        serviceEvent.AddEventHandler(service, Delegate.CreateDelegate(serviceEvent.EventHandlerType, this, nameof(OnServiceEvent)));
                    service.Start(new PluginServiceContext(context.PluginContext, parameters));
                }
                catch (Exception exception)
                {
                    context.Log(ServiceLogType.ServiceException, id, exception);
                    throw;
                }
                context.Log(ServiceLogType.ServiceStarted, id);
            }

            public void Stop()
            {
                context.Log(ServiceLogType.ServiceStop, id);
                try
                {
                    service.Stop();
                }
                catch (Exception exception)
                {
                    context.Log(ServiceLogType.ServiceException, id, exception);
                    throw;
                }
                context.Log(ServiceLogType.ServiceStopped, id);
            }

            /// <summary>
            /// Runs the process of the event that the arguments name, with the event's data: a
            /// dictionary of parameter values, or the value of the process's first parameter. The
            /// process's result or error is the event's outcome.
            /// </summary>
            public void OnServiceEvent(object sender, ServiceEventArgs args)
            {
                if (!eventProcessIds.TryGetValue(args.Name, out var processId))
                {
                    context.Log(ServiceLogType.EventRejected, args.Name);
                    throw new Exception($"Unknown event name [{args.Name}] specified.");
                }
                context.Log(ServiceLogType.EventFired, processId, args.Data);
                context.Log(ServiceLogType.EventStart, processId, args.Data);
                try
                {
                    var parameterValues = args.Data as IReadOnlyDictionary<string, object> ?? solution.GetProcessInfo(processId).ParameterInfo.Keys
                        .Take(1).ToDictionary(name => name, _ => args.Data);
                    args.Outcome.Result = solution.Run(processId, parameterValues, context.GetProcessContext(), context.ProcessContextFactory, null, id);
                }
                catch (FunctionFailedException failure)
                {
                    args.Outcome.ProcessError = failure.InnerException;
                    context.Log(ServiceLogType.EventException, processId, failure.InnerException);
                }
                finally
                {
                    context.Log(ServiceLogType.EventEnd, processId);
                }
            }
        }

        /// <summary>
        /// The context a service's plugin object runs in: the values of the service's properties
        /// by property id, and the log of the service's plugin context.
        /// </summary>
        private sealed class PluginServiceContext(IPluginServiceContext context, IReadOnlyDictionary<string, object> parameters)
            : Plugin.Common.IServiceContext
        {
            public IDictionary<string, object> Parameters { get; } = parameters.ToDictionary();

            public bool HasParameter(string parameterName) => Parameters.ContainsKey(parameterName);

            public T GetParameterValue<T>(string parameterName) => (T)Parameters[parameterName];

            public void Log(string message) => context.Log(message);
        }

        private sealed record ProcessInfo(IReadOnlyDictionary<string, Type> ParameterInfo, Type ResultType) : IProcessInfo;
    }
}
