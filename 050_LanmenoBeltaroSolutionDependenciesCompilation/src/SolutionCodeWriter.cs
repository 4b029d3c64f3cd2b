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

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation
{
    /// <summary>
    /// Writes the C# code of a solution: a class per generated type, a settings class holding the
    /// solution's setting texts and a property per setting, and per process a static class whose
    /// Execute method runs the process's functions in order. Each function is a method whose body its plugin's code
    /// generator writes; its properties are the method's parameters and its output the method's
    /// return value.
    /// </summary>
    internal sealed class SolutionCodeWriter
    {
        private const string ConverterName = "global::Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime.ValueConverter";
        private const string ReferenceTypeName = "global::Lanmeno.Beltaro.Common.SDK.System.Properties.Reference";
        private const string ProcessLogTypeName = "global::Lanmeno.Beltaro.Interfaces.Compilation.Runtime.ProcessLogType";

        private readonly ICompilerClient client;
        private readonly TypeNameWriter typeNames = new();
        private readonly IConversionStrategy conversionStrategy = new JsonConversionStrategy();

        public SolutionCodeWriter(ICompilerClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Gets the assemblies that the written code uses: those of the compiled types it names
        /// and those of the function plugins.
        /// </summary>
        public HashSet<Assembly> Assemblies => typeNames.Assemblies;

        public string Write(Solution solution, IEnumerable<Process> processes)
        {
            var code = new StringBuilder();
            code.AppendLine($"namespace {CodeNames.Namespace}")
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
            foreach (var process in processes)
            {
                WriteProcess(code, process);
            }
            // Written last: the classes of the generated types are known only once everything
            // that names them has been written.
            code.Append(typeNames.ClassesCode)
                .AppendLine("}");
            return code.ToString();
        }

        private void WriteProcess(StringBuilder code, Process process)
        {
            var parameterProperties = process.Parameters?.GetProperties().ToList() ?? new List<ITypeProperty>();
            code.AppendLine($"    public static class {CodeNames.GetProcessClassName(process.Id)}")
                .AppendLine("    {")
                .AppendLine($"        public const string {CodeNames.FullNameFieldName} = {Literal(process.FullName)};")
                .AppendLine($"        public static readonly global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Type> {CodeNames.ParameterInfoFieldName} = new global::System.Collections.Generic.Dictionary<string, global::System.Type>")
                .AppendLine("        {")
                .AppendLine(string.Join("," + Environment.NewLine, parameterProperties.Select(p => $"            [{Literal(p.Name)}] = typeof({typeNames.GetTypeName(p.TypeReference)})")))
                .AppendLine("        };")
                .AppendLine($"        public static readonly global::System.Type {CodeNames.ResultTypeFieldName} = {(process.Result == null ? "null" : $"typeof({typeNames.GetTypeName(process.Result)})")};")
                .AppendLine($"        public static object {CodeNames.ExecuteMethodName}(global::Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IProcessContext processContext, global::System.Collections.Generic.IReadOnlyDictionary<string, object> parameterValues, {CodeNames.SettingsClassName} settings)")
                .AppendLine("        {");

            // The names the generated code holds each reference's data under, by the reference's
            // id: the settings, the process parameters and the result of each function.
            var variables = new Dictionary<string, string> { [client.SettingsResourceId] = "settings" };
            if (process.Parameters != null)
            {
                var parametersType = typeNames.GetTypeName(process.Parameters);
                code.AppendLine($"            var parameters = new {parametersType}();");
                for (var i = 0; i < parameterProperties.Count; i++)
                {
                    var property = parameterProperties[i];
                    code.AppendLine($"            if (parameterValues.TryGetValue({Literal(property.Name)}, out var value{i})) parameters.{CodeNames.GetIdentifier(property.Name)} = {ConverterName}.To<{typeNames.GetTypeName(property.TypeReference)}>(value{i});");
                }
                variables.Add(process.ParametersId, "parameters");
            }

            var functionMethods = new StringBuilder();
            var index = 0;
            foreach (var function in process.Functions)
            {
                WriteFunction(code, functionMethods, function, ++index, variables);
            }
            code.AppendLine("            return null;")
                .AppendLine("        }")
                .Append(functionMethods)
                .AppendLine("    }");
        }

        private void WriteFunction(StringBuilder code, StringBuilder functionMethods, Function function, int index, Dictionary<string, string> variables)
        {
            // The functions of an execution path (a branch or loop of a control flow function)
            // need the path's call written into the function's code; no plugin contract says how
            // yet, so such a function is refused rather than compiled without its paths.
            if (function.ExecutionPaths.Any(p => p.Functions.Length > 0))
                throw new NotSupportedException($"Function [{function.FullName}] runs functions in execution paths, which this version of the compiler does not compile.");
            typeNames.Assemblies.Add(function.ComponentType.Assembly);
            var properties = function.GetFunctionData().Properties.Values.ToList();
            var builder = new FunctionBuilder();
            function.GetCodeGenerator()?.GenerateCode(builder);

            var methodName = "Function" + index;
            var resultVariable = "result" + index;
            var returnType = function.Output == null ? "void" : typeNames.GetTypeName(function.Output);
            functionMethods.AppendLine($"        private static {returnType} {methodName}(global::Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IFunctionContext {builder.ContextParamName}{string.Concat(properties.Select(p => $", {GetParameterTypeName(p)} {builder.GetParamName(p.Id)}"))})")
                .AppendLine("        {")
                .Append(builder.Code)
                .AppendLine("        }");

            if (function.Output != null)
                code.AppendLine($"            {returnType} {resultVariable} = default;");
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
            code.AppendLine($"                {(function.Output != null ? resultVariable + " = " : string.Empty)}{methodName}(processContext.GetFunctionContext({Literal(function.Id)}){string.Concat(properties.Select(p => $", {ArgumentName(index, p.Id)}"))});")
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
            if (function.Output != null)
                variables[function.Id] = resultVariable;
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
                var target = GetValueCode(function, property, variables);
                var setter = client.IsPropertyValueAssignable(property.Value)
                    ? $"value => {target} = value"
                    : "value => throw new global::System.NotSupportedException(\"Assignment not allowed.\")";
                return $"new {GetParameterTypeName(property)}(() => {target}, {setter})";
            }
            return GetValueCode(function, property, variables);
        }

        private string GetValueCode(Function function, IPropertyData property, Dictionary<string, string> variables)
        {
            if (!client.IsExpression(property.Value))
                return GetValueCode(property.Value, property.TypeReference);

            // Each reference becomes the variable holding its data followed by its property path.
            var resolvedReferences = client.GetReferences(property.Value)
                .Select(r => (variables.TryGetValue(r.Id, out var variable) ? variable : r.Name) +
                    string.Concat(r.PropertyPath.Select(s => s.PropertyOperator + CodeNames.GetIdentifier(s.Name))))
                .ToArray();
            var expression = client.GetCompiledExpression(property.Value, function.Id, resolvedReferences, conversionStrategy);
            var valueType = client.GetPropertyValueType(function.Id, property.Value);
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
        /// Takes the code of one function from its plugin's code generator.
        /// </summary>
        private sealed class FunctionBuilder : IFunctionBuilder
        {
            public StringBuilder Code { get; } = new();

            public string ContextParamName => "context";

            public string GetParamName(string propertyId) => "p_" + CodeNames.GetIdentifier(propertyId).TrimStart('@');

            public void AddCode(string code) => Code.AppendLine(code);
        }
    }
}
