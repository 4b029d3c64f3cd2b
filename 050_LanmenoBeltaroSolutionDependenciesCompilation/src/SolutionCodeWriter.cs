using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions;
using Microsoft.CodeAnalysis.CSharp;
using IServiceBuilder = Lanmeno.Beltaro.Plugin.Common.CodeGeneration.IServiceBuilder;
using NextResult = Lanmeno.Beltaro.Plugin.Common.CodeGeneration.NextResult;
using ServiceCodeGenerator = Lanmeno.Beltaro.Plugin.Common.ServiceCodeGenerator;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Writes the C# code of a solution: a class per generated type, a settings class holding the
    /// solution's setting texts and a property per setting, per process a static class whose
    /// Execute method runs the process's functions in order, and per service a static class that
    /// creates the service's plugin object and names the process of each of its events. Each function
    /// is a method whose body its plugin's code generator writes; its properties are the method's
    /// parameters and its output the method's return value. A function with execution paths hands
    /// back the paths to take through an out parameter, as the plugin compiler's harness does; a
    /// function that runs a process is written as the call of that process's class.
    /// </summary>
    internal sealed class SolutionCodeWriter
    {
        private const string ConverterName = "global::Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime.ValueConverter";
        private const string ReferenceTypeName = "global::Lanmeno.Beltaro.Common.SDK.System.Properties.Reference";
        private const string ProcessLogTypeName = "global::Lanmeno.Beltaro.Interfaces.Compilation.Runtime.ProcessLogType";
        private const string RunnerTypeName = "global::Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime.ProcessRunner";
        private const string NextResultsTypeName = "global::System.Collections.Generic.IEnumerable<global::Lanmeno.Beltaro.Plugin.Common.CodeGeneration.NextResult>";
        private const string DictionaryTypeName = "global::System.Collections.Generic.IReadOnlyDictionary<string, object>";

        /// <summary>
        /// The name of the out parameter that receives the paths a function takes, the one the
        /// plugin compiler's function harness gives it.
        /// </summary>
        private const string ExecutionPathsParamName = "executionPaths__";

        private readonly ICompilerClient client;
        private readonly TypeNameWriter typeNames = new();
        private readonly IConversionStrategy conversionStrategy = new JsonConversionStrategy();
        private readonly HashSet<string> writtenProcessIds = new();
        private readonly Queue<Process> calledProcesses = new();
        private Solution solution;
        private int index;

        public SolutionCodeWriter(ICompilerClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Gets the assemblies that the written code uses: those of the compiled types it names
        /// and those of the function plugins.
        /// </summary>
        public HashSet<Assembly> Assemblies => typeNames.Assemblies;

        /// <summary>
        /// Writes the given services with their event processes and the given processes, and each
        /// process that one of them calls.
        /// </summary>
        public string Write(Solution solution, IEnumerable<Process> processes, IEnumerable<Service> services)
        {
            this.solution = solution;
            typeNames.Assemblies.Add(typeof(NextResult).Assembly);
            var code = new StringBuilder();
            // The namespaces the plugin compiler's harness gives a plugin's code.
            code.AppendLine("using System;")
                .AppendLine("using System.Linq;")
                .AppendLine("using System.Collections;")
                .AppendLine("using System.Collections.Generic;")
                .AppendLine("using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;")
                .AppendLine($"namespace {CodeNames.Namespace}")
                .AppendLine("{")
                .AppendLine($"    public sealed class {CodeNames.SettingsClassName}")
                .AppendLine("    {")
                // The settings' own texts, by name; the compiled solution sets the properties from
                // them and the values it is given.
                .AppendLine($"        public static readonly global::System.Collections.Generic.IReadOnlyDictionary<string, string> {CodeNames.SettingValuesFieldName} = new global::System.Collections.Generic.Dictionary<string, string>")
                .AppendLine("        {")
                .AppendLine(string.Join("," + Environment.NewLine, solution.Settings.Select(s => $"            [{Literal(s.Name)}] = {(s.Value == null ? "null" : Literal(Convert.ToString(s.Value, CultureInfo.InvariantCulture)))}")))
                .AppendLine("        };");
            foreach (var setting in solution.Settings)
            {
                code.AppendLine($"        public {typeNames.GetTypeName(setting.TypeReference)} {CodeNames.GetIdentifier(setting.Name)} {{ get; set; }}");
            }
            code.AppendLine("    }");
            foreach (var service in services)
            {
                WriteService(code, service);
                processes = service.ServiceEvents.Concat(processes);
            }
            foreach (var process in processes)
            {
                WriteProcess(code, process);
            }
            while (calledProcesses.TryDequeue(out var calledProcess))
            {
                WriteProcess(code, calledProcess);
            }
            // Written last: the classes of the generated types are known only once everything
            // that names them has been written.
            code.Append(typeNames.ClassesCode)
                .AppendLine("}");
            return code.ToString();
        }

        private void WriteProcess(StringBuilder code, Process process)
        {
            if (!writtenProcessIds.Add(process.Id))
                return;
            index = 0;
            var parameterProperties = process.Parameters?.GetProperties().ToList() ?? new List<ITypeProperty>();
            var parametersType = process.Parameters == null ? null : typeNames.GetTypeName(process.Parameters);
            code.AppendLine($"    public static class {CodeNames.GetProcessClassName(process.Id)}")
                .AppendLine("    {")
                .AppendLine($"        public const string {CodeNames.FullNameFieldName} = {Literal(process.FullName)};")
                .AppendLine($"        public static readonly global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Type> {CodeNames.ParameterInfoFieldName} = new global::System.Collections.Generic.Dictionary<string, global::System.Type>")
                .AppendLine("        {")
                .AppendLine(string.Join("," + Environment.NewLine, parameterProperties.Select(p => $"            [{Literal(p.Name)}] = typeof({typeNames.GetTypeName(p.TypeReference)})")))
                .AppendLine("        };")
                .AppendLine($"        public static readonly global::System.Type {CodeNames.ResultTypeFieldName} = {(process.Result == null ? "null" : $"typeof({typeNames.GetTypeName(process.Result)})")};");

            // The process's parameters object, from values given by parameter name (as the server
            // and the test runner give them) or by parameter id (as the designer's debugger does).
            code.AppendLine($"        public static object {CodeNames.CreateParametersMethodName}({DictionaryTypeName} parameterValues)")
                .AppendLine("        {");
            if (process.Parameters == null)
                code.AppendLine("            return null;");
            else
            {
                code.AppendLine($"            var parameters = new {parametersType}();");
                for (var i = 0; i < parameterProperties.Count; i++)
                {
                    var property = parameterProperties[i];
                    code.AppendLine($"            if (parameterValues.TryGetValue({Literal(property.Name)}, out var value{i}) || parameterValues.TryGetValue({Literal(property.Id)}, out value{i})) parameters.{CodeNames.GetIdentifier(property.Name)} = {ConverterName}.To<{typeNames.GetTypeName(property.TypeReference)}>(value{i});");
                }
                code.AppendLine("            return parameters;");
            }
            code.AppendLine("        }")
                .AppendLine($"        public static object {CodeNames.ExecuteMethodName}({RunnerTypeName} runner, global::Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IProcessContext processContext, object parameterObject)")
                .AppendLine("        {")
                .AppendLine($"            var settings = ({CodeNames.SettingsClassName})runner.Settings;");

            // The names the generated code holds each reference's data under, by the reference's
            // id: the settings, the process parameters and the result of each function.
            var variables = new Dictionary<string, string> { [client.SettingsResourceId] = "settings" };
            if (process.Parameters != null)
            {
                code.AppendLine($"            var parameters = ({parametersType})parameterObject;");
                variables.Add(process.ParametersId, "parameters");
            }

            var functionMethods = new StringBuilder();
            WriteFunctions(code, functionMethods, process.Functions, variables);
            code.AppendLine("            return null;")
                .AppendLine("        }")
                .Append(functionMethods)
                .AppendLine("    }");
        }

        private void WriteFunctions(StringBuilder code, StringBuilder functionMethods, IEnumerable<Function> functions, Dictionary<string, string> variables)
        {
            foreach (var function in functions)
            {
                WriteFunction(code, functionMethods, function, ++index, variables);
            }
        }

        private void WriteFunction(StringBuilder code, StringBuilder functionMethods, Function function, int index, Dictionary<string, string> variables)
        {
            typeNames.Assemblies.Add(function.ComponentType.Assembly);
            var functionData = function.GetFunctionData();
            var runProcess = function.ComponentType.GetCustomAttribute<RunProcessAttribute>();
            var properties = functionData.Properties.Values.Where(p => p.Id != runProcess?.ProcessReferencePropertyId).ToList();
            var hasExecutionPaths = functionData.ExecutionPaths.Count > 0;
            var methodName = "Function" + index;
            var resultVariable = "result" + index;
            var pathsVariable = "paths" + index;
            var returnType = function.Output == null ? "void" : typeNames.GetTypeName(function.Output);
            if (runProcess == null)
            {
                var builder = new FunctionBuilder(typeNames);
                function.GetCodeGenerator()?.GenerateCode(builder);
                functionMethods.AppendLine($"        private static {returnType} {methodName}(global::Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IFunctionContext {builder.ContextParamName}{string.Concat(properties.Select(p => $", {GetParameterTypeName(p)} {builder.GetParamName(p.Id)}"))}{(hasExecutionPaths ? $", out {NextResultsTypeName} {ExecutionPathsParamName}" : string.Empty)})")
                    .AppendLine("        {")
                    // A function that takes no path this time need not say so.
                    .AppendLine(hasExecutionPaths ? $"            {ExecutionPathsParamName} = null;" : string.Empty)
                    .Append(builder.Code)
                    .AppendLine("        }");
            }

            if (function.Output != null)
                code.AppendLine($"            {returnType} {resultVariable} = default;");
            if (hasExecutionPaths)
                code.AppendLine($"            {NextResultsTypeName} {pathsVariable} = null;");
            code.AppendLine("            try")
                .AppendLine("            {")
                .AppendLine($"                processContext.Log({ProcessLogTypeName}.StatementStart, {Literal(function.Id)}, {Literal(function.FullName)});");
            foreach (var property in properties)
            {
                code.AppendLine($"                {GetParameterTypeName(property)} {ArgumentName(index, property.Id)} =")
                    // An expression's own text is placed on lines named after the function and the
                    // property, so a compile error in it says where the expression stands.
                    .AppendLine($"#line 1 \"{function.FullName}.{property.Id}\"")
                    .AppendLine(GetPropertyValueCode(function, property, variables))
                    .AppendLine("#line default")
                    .AppendLine("                ;");
            }
            var call = runProcess == null
                ? $"{methodName}(processContext.GetFunctionContext({Literal(function.Id)}){string.Concat(properties.Select(p => $", {ArgumentName(index, p.Id)}"))}{(hasExecutionPaths ? $", out {pathsVariable}" : string.Empty)})"
                : WriteProcessCall(code, function, functionData.Properties[runProcess.ProcessReferencePropertyId].Value as IProcessReference, properties, index);
            code.AppendLine(function.Output != null
                    ? $"                {resultVariable} = {call};"
                    : $"                {call};")
                .AppendLine($"                processContext.Log({ProcessLogTypeName}.StatementEnd, {Literal(function.Id)}, {Literal(function.FullName)});");
            // A return function ends the process with the value of the property its attribute
            // names.
            if (function.ComponentType.GetCustomAttribute<ReturnAttribute>() is { } returnAttribute)
                code.AppendLine($"                return {ArgumentName(index, returnAttribute.ReturnValuePropertyId)};");
            code.AppendLine("            }")
                .AppendLine("            catch (global::System.Exception exception) when (exception is not global::Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime.FunctionFailedException)")
                .AppendLine("            {")
                .AppendLine($"                throw new global::Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime.FunctionFailedException({Literal(function.FullName)}, exception);")
                .AppendLine("            }");
            if (hasExecutionPaths)
                WriteExecutionPaths(code, functionMethods, function, functionData, pathsVariable, variables);
            if (function.Output != null)
                variables[function.Id] = resultVariable;
        }

        /// <summary>
        /// Runs the functions of each path the function took, in the order it took them, with the
        /// value it gave the path: once, or once for each item of the value where the path's
        /// iteration hint says it iterates. The path's functions see the data in scope before the
        /// function and the path's value.
        /// </summary>
        private void WriteExecutionPaths(StringBuilder code, StringBuilder functionMethods, Function function, IFunctionData functionData, string pathsVariable, Dictionary<string, string> variables)
        {
            var nextVariable = "next" + index;
            code.AppendLine($"            foreach (var {nextVariable} in {pathsVariable} ?? global::System.Linq.Enumerable.Empty<global::Lanmeno.Beltaro.Plugin.Common.CodeGeneration.NextResult>())")
                .AppendLine("            {");
            foreach (var path in function.ExecutionPaths)
            {
                var iterationHint = functionData.ExecutionPaths.GetValueOrDefault(path.PluginId)?.IterationHint;
                var itemVariable = "item" + ++index;
                var values = iterationHint is IterationHint.Iterate or IterationHint.IterateGrouped
                    ? $"(global::System.Collections.IEnumerable){nextVariable}.Value ?? global::System.Array.Empty<object>()"
                    : $"new object[] {{ {nextVariable}.Value }}";
                code.AppendLine($"            if ({nextVariable}.Key == {Literal(path.PluginId)})")
                    .AppendLine($"            foreach (var {itemVariable} in {values})")
                    .AppendLine("            {")
                    .AppendLine($"                processContext.Log({ProcessLogTypeName}.SectionStart, {Literal(path.Id)}, {Literal(path.FullName)});");
                var pathVariables = new Dictionary<string, string>(variables);
                // A path whose result is a list stands for one item of it.
                var resultType = path.Result?.IsEnumerable == true ? path.Result.GetEnumerableContentType() : path.Result;
                if (resultType != null)
                {
                    var pathVariable = "path" + index;
                    code.AppendLine($"                var {pathVariable} = {ConverterName}.To<{typeNames.GetTypeName(resultType)}>({itemVariable});");
                    pathVariables[path.Id] = pathVariable;
                }
                WriteFunctions(code, functionMethods, path.Functions, pathVariables);
                code.AppendLine($"                processContext.Log({ProcessLogTypeName}.SectionEnd, {Literal(path.Id)}, {Literal(path.FullName)});")
                    .AppendLine("            }");
            }
            code.AppendLine("            }");
        }

        /// <summary>
        /// Writes the parameters object of the process that a run process function calls, each
        /// parameter from the function's property of its name, and gives the call of the process,
        /// which runs it in a process context under the caller's.
        /// </summary>
        private string WriteProcessCall(StringBuilder code, Function function, IProcessReference processReference, List<IPropertyData> properties, int index)
        {
            var calledProcess = solution.Processes.FirstOrDefault(p => p.Id == processReference?.Id)
                ?? throw new Exception($"Function [{function.FullName}] runs process [{processReference?.Name}], which is not in the solution.");
            if (!writtenProcessIds.Contains(calledProcess.Id))
                calledProcesses.Enqueue(calledProcess);
            var inputVariable = "input" + index;
            if (calledProcess.Parameters == null)
                code.AppendLine($"                object {inputVariable} = null;");
            else
            {
                code.AppendLine($"                var {inputVariable} = new {typeNames.GetTypeName(calledProcess.Parameters)}();");
                foreach (var parameter in calledProcess.Parameters.GetProperties())
                {
                    if (properties.FirstOrDefault(p => p.Id == parameter.Name || p.Id == parameter.Id) is { } property)
                        code.AppendLine($"                {inputVariable}.{CodeNames.GetIdentifier(parameter.Name)} = {ConverterName}.To<{typeNames.GetTypeName(parameter.TypeReference)}>({ArgumentName(index, property.Id)});");
                }
            }
            var call = $"runner.RunProcess({Literal(calledProcess.Id)}, {inputVariable}, processContext)";
            return function.Output == null ? call : $"{ConverterName}.To<{typeNames.GetTypeName(function.Output)}>({call})";
        }

        /// <summary>
        /// Writes the class of a service: its event processes by event name, the values of its
        /// properties by property id, and the creation of its plugin object, whose code the
        /// service's code generator writes with the properties as the parameters of the method.
        /// </summary>
        private void WriteService(StringBuilder code, Service service)
        {
            var properties = service.GetServiceData().Properties.Values.OrderBy(p => CodeNames.GetPluginParameterName(p.Id)).ToList();
            var builder = new ServiceBuilder(typeNames);
            ((ServiceCodeGenerator)service.GetCodeGenerator()).GenerateCode(builder);
            var variables = new Dictionary<string, string> { [client.SettingsResourceId] = "settings" };
            code.AppendLine($"    public static class {CodeNames.GetServiceClassName(service.Id)}")
                .AppendLine("    {")
                .AppendLine($"        public const string {CodeNames.FullNameFieldName} = {Literal(service.FullName)};")
                .AppendLine($"        public static readonly global::System.Collections.Generic.IReadOnlyDictionary<string, string> {CodeNames.EventsFieldName} = new global::System.Collections.Generic.Dictionary<string, string>")
                .AppendLine("        {")
                .AppendLine(string.Join("," + Environment.NewLine, service.ServiceEvents.Select(e => $"            [{Literal(e.Name)}] = {Literal(e.Id)}")))
                .AppendLine("        };")
                .AppendLine($"        public static {DictionaryTypeName} {CodeNames.GetParametersMethodName}(object settingValues)")
                .AppendLine("        {")
                .AppendLine($"            var settings = ({CodeNames.SettingsClassName})settingValues;")
                .AppendLine("            return new global::System.Collections.Generic.Dictionary<string, object>")
                .AppendLine("            {");
            foreach (var property in properties)
            {
                code.AppendLine($"                [{Literal(property.Id)}] =")
                    .AppendLine($"#line 1 \"{service.FullName}.{property.Id}\"")
                    .AppendLine(GetValueCode(service.Id, property, variables))
                    .AppendLine("#line default")
                    .AppendLine("                ,");
            }
            code.AppendLine("            };")
                .AppendLine("        }")
                .AppendLine($"        public static global::Lanmeno.Beltaro.Plugin.Common.IService {CodeNames.CreateMethodName}({DictionaryTypeName} parameters) =>")
                .AppendLine($"            CreateService({string.Join(", ", properties.Select(p => $"{ConverterName}.To<{typeNames.GetTypeName(p.TypeReference)}>(parameters[{Literal(p.Id)}])"))});")
                .AppendLine($"        private static global::Lanmeno.Beltaro.Plugin.Common.IService CreateService({string.Join(", ", properties.Select(p => $"{typeNames.GetTypeName(p.TypeReference)} {CodeNames.GetPluginParameterName(p.Id)}"))})")
                .AppendLine("        {")
                .Append(builder.Code)
                .AppendLine("        }")
                .AppendLine("    }");
        }

        /// <summary>
        /// A property that the function writes its value to is passed as a reference to the
        /// expression's target, which the function's code reads and writes through its Value.
        /// </summary>
        private string GetParameterTypeName(IPropertyData property) =>
            property.ValueUsage == ValueUseOption.ValueWriting
                ? $"{ReferenceTypeName}<{typeNames.GetTypeName(property.TypeReference)}>"
                : typeNames.GetTypeName(property.TypeReference);

        private string GetPropertyValueCode(Function function, IPropertyData property, Dictionary<string, string> variables)
        {
            if (property.ValueUsage == ValueUseOption.ValueWriting)
            {
                var target = GetValueCode(function.Id, property, variables);
                var setter = client.IsPropertyValueAssignable(property.Value)
                    ? $"value => {target} = value"
                    : "value => throw new global::System.NotSupportedException(\"Assignment not allowed.\")";
                return $"new {GetParameterTypeName(property)}(() => {target}, {setter})";
            }
            return GetValueCode(function.Id, property, variables);
        }

        private string GetValueCode(string componentId, IPropertyData property, Dictionary<string, string> variables)
        {
            if (!client.IsExpression(property.Value))
                return GetValueCode(property.Value, property.TypeReference);

            // Each reference becomes the variable holding its data followed by its property path.
            var resolvedReferences = client.GetReferences(property.Value)
                .Select(r => (variables.TryGetValue(r.Id, out var variable) ? variable : r.Name) +
                    string.Concat(r.PropertyPath.Select(s => s.PropertyOperator + CodeNames.GetIdentifier(s.Name))))
                .ToArray();
            var expression = client.GetCompiledExpression(property.Value, componentId, resolvedReferences, conversionStrategy);
            var valueType = client.GetPropertyValueType(componentId, property.Value);
            return valueType != null && valueType.IsCompiled && property.TypeReference != null && property.TypeReference.IsCompiled &&
                valueType.GetUnderlyingType() != property.TypeReference.GetUnderlyingType()
                ? $"{ConverterName}.To<{typeNames.GetTypeName(property.TypeReference)}>({expression})"
                : expression;
        }

        /// <summary>
        /// Gets the code of a static value: text as it is for a text type, any other value through
        /// the converter from its invariant text or its JSON.
        /// </summary>
        private string GetValueCode(object value, ITypeReference typeReference)
        {
            var typeName = typeNames.GetTypeName(typeReference);
            if (value == null)
                return $"default({typeName})";
            if (value is string text && typeReference?.IsCompiled == true && typeReference.GetUnderlyingType() == typeof(string))
                return Literal(text);
            var valueText = value as string ?? (value is IConvertible convertible
                ? convertible.ToString(CultureInfo.InvariantCulture)
                : JsonSerializer.Serialize(value, value.GetType()));
            return $"{ConverterName}.To<{typeName}>({Literal(valueText)})";
        }

        private static string ArgumentName(int index, string propertyId) =>
            $"argument{index}_{CodeNames.GetIdentifier(propertyId).TrimStart('@')}";

        private static string Literal(string text) => SymbolDisplay.FormatLiteral(text, true);

        /// <summary>
        /// Takes the code of one function from its plugin's code generator, through the current
        /// builder contract or through the plugin compiler's one, which also names the parameter
        /// that receives the paths the function takes.
        /// </summary>
        private sealed class FunctionBuilder(TypeNameWriter typeNames) : Interfaces.Plugin.FunctionProvider.IFunctionBuilder, Plugin.Common.CodeGeneration.IFunctionBuilder
        {
            public StringBuilder Code { get; } = new();

            public string ContextParamName => "context";

            public string ExecutionPathOutParamName => ExecutionPathsParamName;

            public string GetParamName(string propertyId) => "p_" + CodeNames.GetIdentifier(propertyId).TrimStart('@');

            public void AddCode(string code) => Code.AppendLine(code);

            public void AddAssemblyReference(Type type) => typeNames.Assemblies.Add(type.Assembly);

            public string GetTypeName(Plugin.Common.ITypeReference typeReference) => typeNames.GetTypeName(typeReference.GetUnderlyingType());
        }

        /// <summary>
        /// Takes the code that creates a service's plugin object from the service's code generator.
        /// </summary>
        private sealed class ServiceBuilder(TypeNameWriter typeNames) : IServiceBuilder
        {
            public StringBuilder Code { get; } = new();

            public void AddCode(string code) => Code.AppendLine(code);

            public void AddAssemblyReference(Type type) => typeNames.Assemblies.Add(type.Assembly);
        }
    }
}
