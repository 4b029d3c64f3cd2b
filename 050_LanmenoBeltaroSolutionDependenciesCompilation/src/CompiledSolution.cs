using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Runs the processes of a compiled solution assembly, with the solution's setting values
    /// overridden by the given settings.
    /// </summary>
    internal sealed class CompiledSolution : ICompiledSolution
    {
        private readonly Assembly assembly;
        private readonly IExecutionContextFactory executionContextFactory;
        private object settingValues;

        public CompiledSolution(Assembly assembly, ISettings settings, IExecutionContextFactory executionContextFactory)
        {
            this.assembly = assembly;
            this.executionContextFactory = executionContextFactory;
            UpdateSettings(settings);
        }

        public ProcessOutcome ExecuteProcess(string processId, IReadOnlyDictionary<string, object> parameters, IProcessContextFactory processContextFactory)
        {
            var processType = GetProcessType(processId);
            var fullName = (string)processType.GetField(CodeNames.FullNameFieldName).GetValue(null);
            var executionContext = executionContextFactory.Create(processId, null, parameters, null);
            var processContext = processContextFactory.Create(null);
            processContext.Log(ProcessLogType.ProcessStart, processId, fullName, () => parameters);
            try
            {
                var result = processType.GetMethod(CodeNames.ExecuteMethodName).Invoke(null, [processContext, parameters, settingValues]);
                processContext.Log(ProcessLogType.ProcessReturning, processId, fullName, () => result);
                return ProcessOutcome.Success(result);
            }
            catch (TargetInvocationException exception)
            {
                // A function's failure names the function; any other error is the process's own.
                var (functionName, error) = exception.InnerException is FunctionFailedException failure
                    ? (failure.FunctionName, failure.InnerException)
                    : (fullName, exception.InnerException);
                executionContext.Error = error;
                processContext.Log(ProcessLogType.ProcessException, processId, fullName, () => error);
                return ProcessOutcome.Failure(functionName, error);
            }
            finally
            {
                // The metrics logger records a run from the execution context that ends it.
                processContext.Log(ProcessLogType.ProcessEnd, processId, fullName, () => executionContext);
            }
        }

        public void StartService(string serviceId) =>
            throw new NotSupportedException("Services are not compiled by this version of the compiler.");

        /// <summary>
        /// No service is ever started, so there is none to stop.
        /// </summary>
        public void StopService(string serviceId)
        {
        }

        public bool IsServiceRunning(string serviceId) => false;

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
            object Resolve(object value) =>
                value is string text
                    ? newSettings.ReferenceReferenceExtractor.ExtractReferences(text).Aggregate(text, (resolved, reference) =>
                        values.TryGetValue(reference.SettingName, out var referenced)
                            ? resolved.Replace(reference.Placeholder, Convert.ToString(Resolve(referenced), CultureInfo.InvariantCulture))
                            : resolved)
                    : value;

            var settings = Activator.CreateInstance(settingsType);
            foreach (var (name, value) in values)
            {
                var property = settingsType.GetProperty(CodeNames.GetIdentifier(name).TrimStart('@'));
                property.SetValue(settings, ValueConverter.Convert(Resolve(value), property.PropertyType));
            }
            settingValues = settings;
        }

        private Type GetProcessType(string processId) =>
            assembly.GetType(CodeNames.GetProcessClassFullName(processId))
            ?? throw new Exception($"Cannot locate process with id [{processId}] in the compiled solution.");

        private sealed record ProcessInfo(IReadOnlyDictionary<string, Type> ParameterInfo, Type ResultType) : IProcessInfo;
    }
}
