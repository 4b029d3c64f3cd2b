using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

namespace Lanmeno.Beltaro.SolutionDependencies.Tests;

/// <summary>
/// A plugin function whose properties are texts and whose designer is its data.
/// </summary>
public abstract class TextFunctionProvider(Action<IFunctionBuilder> generateCode, params (string Id, ValueUseOption Usage)[] properties) : IFunctionProvider
{
    public string Name => GetType().Name;
    public string SearchKeywords => "";
    public string Category => "";

    public virtual IFunctionDesigner CreateDesigner(IFunctionDesignerContext context, IFunctionData data) =>
        new Designer(properties.ToDictionary(p => p.Id, p => new Property(p.Id, context.TypeReferenceFactory.CreateCompiled(typeof(string)), p.Usage)
            { Value = data?.Properties[p.Id].Value }), GetExecutionPaths(context.TypeReferenceFactory), null);

    /// <summary>
    /// The execution paths of the function, by id.
    /// </summary>
    protected virtual Dictionary<string, IExecutionPathData> GetExecutionPaths(ITypeReferenceFactory types) => [];

    /// <summary>
    /// The name of the parameter that receives the paths the function takes, which the plugin
    /// compiler's builder gives.
    /// </summary>
    protected static string PathsParamName(IFunctionBuilder builder) =>
        ((Lanmeno.Beltaro.Plugin.Common.CodeGeneration.IFunctionBuilder)builder).ExecutionPathOutParamName;

    public IFunctionCodeGenerator CreateCodeGenerator() => new CodeGenerator(generateCode);
    public IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context) => data;

    public bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
    {
        updatedData = null;
        return false;
    }

    private sealed class CodeGenerator(Action<IFunctionBuilder> generateCode) : IFunctionCodeGenerator
    {
        public void GenerateCode(IFunctionBuilder builder) => generateCode(builder);
    }

    protected sealed class Designer(Dictionary<string, Property> properties, Dictionary<string, IExecutionPathData> paths, ITypeReference result) : IFunctionDesigner, IFunctionData
    {
        public IReadOnlyDictionary<string, IDesignerProperty> Properties => properties.ToDictionary(p => p.Key, p => (IDesignerProperty)p.Value);
        IReadOnlyDictionary<string, IPropertyData> IFunctionData.Properties => properties.ToDictionary(p => p.Key, p => (IPropertyData)p.Value);
        public IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths => paths;
        public ITypeReference Result => result;
        public RuntimeCharacteristics RuntimeCharacteristics => RuntimeCharacteristics.Default;
        public string Version => "1";
        public IFunctionData GetFunctionData() => this;
        public void Validate(IValidationResults validations, Func<object, (bool IsValid, string ValidationMessage)> validationMethod) { }

        public bool TryGetDataForTypeReference<T>(ITypeReference typeReference, out T data)
        {
            data = default;
            return false;
        }

        public event EventHandler DataChanged;
    }

    protected sealed class Property(string id, ITypeReference typeReference, ValueUseOption valueUsage) : IDesignerProperty, IPropertyData
    {
        public string Id => id;
        public string DisplayName => id;
        public ITypeReference TypeReference => typeReference;
        public ValueUseOption ValueUsage => valueUsage;
        public object Value { get; set; }
        public IPropertyEditor Editor => null;
        public IReadOnlyList<IValidator> Validations => [];
        public event EventHandler ValueChanged;
    }

    protected sealed record Path(string Id, string Name, ITypeReference Result, int Order, IterationHint IterationHint, bool ConstitutesControlFlow) : IExecutionPathData;
}

/// <summary>
/// Returns the value of its "Value" property as the process's result.
/// </summary>
[Return("Value")]
public sealed class ReturnFunctionProvider() : TextFunctionProvider(
    builder => builder.AddCode($"{builder.ContextParamName}.Log(\"Returning {{0}}\", {builder.GetParamName("Value")});"),
    ("Value", ValueUseOption.Dynamic));

/// <summary>
/// Writes the value of its "Source" property to its "Target".
/// </summary>
public sealed class SetFunctionProvider() : TextFunctionProvider(
    builder => builder.AddCode($"{builder.GetParamName("Target")}.Value = {builder.GetParamName("Source")};"),
    ("Target", ValueUseOption.ValueWriting), ("Source", ValueUseOption.Dynamic));

/// <summary>
/// Takes its path "Then" when its "Condition" is "yes" and its path "Else" otherwise.
/// </summary>
public sealed class BranchFunctionProvider() : TextFunctionProvider(
    builder => builder.AddCode($"{PathsParamName(builder)} = new[] {{ new NextResult({builder.GetParamName("Condition")} == \"yes\" ? \"Then\" : \"Else\", null) }};"),
    ("Condition", ValueUseOption.Dynamic))
{
    protected override Dictionary<string, IExecutionPathData> GetExecutionPaths(ITypeReferenceFactory types) => new()
    {
        ["Then"] = new Path("Then", "Then", null, 0, IterationHint.Line, true),
        ["Else"] = new Path("Else", "Else", null, 1, IterationHint.Line, true)
    };
}

/// <summary>
/// Takes its path "Each" once for each of the comma separated items of its "Items".
/// </summary>
public sealed class LoopFunctionProvider() : TextFunctionProvider(
    builder => builder.AddCode($"{PathsParamName(builder)} = new[] {{ new NextResult(\"Each\", {builder.GetParamName("Items")}.Split(',')) }};"),
    ("Items", ValueUseOption.Dynamic))
{
    protected override Dictionary<string, IExecutionPathData> GetExecutionPaths(ITypeReferenceFactory types) => new()
    {
        ["Each"] = new Path("Each", "Each", types.CreateCompiled(typeof(List<string>)), 0, IterationHint.Iterate, true)
    };
}

/// <summary>
/// Runs the process it is made for, as the designer makes it when a process is dropped into
/// another: a property holding the process and one per parameter of the process.
/// </summary>
[RunProcess("Process")]
public sealed class RunProcessFunctionProvider(IProcessReference process) : TextFunctionProvider(_ => { })
{
    /// <summary>
    /// The plugin manager lists a plugin's functions by creating each.
    /// </summary>
    public RunProcessFunctionProvider() : this(null) { }

    public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context, IFunctionData data)
    {
        var properties = process.Parameters.GetProperties().ToDictionary(p => p.Name, p => new Property(p.Name, p.TypeReference, ValueUseOption.Dynamic)
            { Value = data?.Properties[p.Name].Value });
        properties["Process"] = new Property("Process", context.TypeReferenceFactory.CreateCompiled(typeof(IProcessReference)), ValueUseOption.Static) { Value = process };
        return new Designer(properties, [], process.Result);
    }
}
