/*
 * Prepares the global Resolver for the domain tests and supplies a simple plugin function for them
 * to use. Register builds a DependencyRegistration from the assemblies that hold
 * TypeReferenceFactory and TypeRegister. It then installs a lookup that answers
 * ISettingReferenceExtractor with a local regex-based extractor and every other type from the
 * registration. It must run before any code asks the Resolver for these services.
 * UrlFunctionProvider exposes a single string "Url" property, and its designer and its function
 * data share the same Property object.
 */
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.Beltaro.SolutionDependencies.Types;

namespace Lanmeno.Beltaro.Domain.Tests;

/// <summary>
/// Registers the solution dependency types package (name rules, the type system) as the programs'
/// SolutionDependencyRegistration does. Setting references come from the compilation package,
/// which is not among these dependencies, so a small stand-in serves them.
/// </summary>
internal static class TestServices
{
    public static void Register()
    {
        var registration = DependencyRegistration.Create([typeof(TypeReferenceFactory).Assembly, typeof(TypeRegister).Assembly]);
        // The extractor is created once, so every request for it returns the same object.
        var settingReferenceExtractor = new SettingReferenceExtractor();
        Resolver.SetRegistration(type => type == typeof(ISettingReferenceExtractor) ? settingReferenceExtractor : registration.GetInstance(type));
    }

    private sealed class SettingReferenceExtractor : ISettingReferenceExtractor
    {
        /// <summary>
        /// Finds every {name} made only of word characters. For "{Host}/api/{Port}" it yields two
        /// references, built from "{Host}" with "Host" and from "{Port}" with "Port". A null value
        /// is read as empty and gives an empty list.
        /// </summary>
        public IReadOnlyList<SettingReference> ExtractReferences(string settingValue) =>
            Regex.Matches(settingValue ?? "", @"\{(\w+)\}").Select(m => new SettingReference(m.Value, m.Groups[1].Value)).ToList();
    }
}

/// <summary>
/// A plugin function with a single "Url" property.
/// </summary>
public sealed class UrlFunctionProvider : IFunctionProvider
{
    public string Name => "Url function";
    public string SearchKeywords => "";
    public string Category => "";

    /// <summary>
    /// With data, the saved "Url" value carries over into the new designer, and the data must hold
    /// a "Url" entry. With null data the property starts with no value.
    /// </summary>
    public IFunctionDesigner CreateDesigner(IFunctionDesignerContext context, IFunctionData data) =>
        new Designer(context.TypeReferenceFactory.CreateCompiled(typeof(string)), data?.Properties["Url"].Value);

    /// <summary>
    /// Code generation is not supported and throws on any call.
    /// </summary>
    public IFunctionCodeGenerator CreateCodeGenerator() => throw new NotSupportedException();
    public IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context) => data;

    /// <summary>
    /// Never offers an update, and leaves the out data null.
    /// </summary>
    public bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
    {
        updatedData = null;
        return false;
    }

    private sealed class Designer : IFunctionDesigner
    {
        /// <summary>
        /// Properties and every Data returned by GetFunctionData hold this same object. An edit to
        /// its Value therefore also shows in data taken earlier.
        /// </summary>
        private readonly Property url;

        public Designer(ITypeReference stringType, object value) => url = new Property(stringType) { Value = value };

        /// <summary>
        /// A new dictionary is built on every read, but it always holds the same url object.
        /// </summary>
        public IReadOnlyDictionary<string, IDesignerProperty> Properties => new Dictionary<string, IDesignerProperty> { ["Url"] = url };
        public IFunctionData GetFunctionData() => new Data(url);
        public void Validate(IValidationResults validations, Func<object, (bool IsValid, string ValidationMessage)> validationMethod) { }

        public bool TryGetDataForTypeReference<T>(ITypeReference typeReference, out T data)
        {
            data = default;
            return false;
        }

        public event EventHandler DataChanged;
    }

    /// <summary>
    /// Serves both as the designer's editable property and as the saved property data, so nothing
    /// is copied between the two.
    /// </summary>
    private sealed class Property(ITypeReference typeReference) : IDesignerProperty, IPropertyData
    {
        public string Id => "Url";
        public string DisplayName => "Url";
        public ITypeReference TypeReference => typeReference;
        public ValueUseOption ValueUsage => ValueUseOption.Static;
        public object Value { get; set; }
        public IPropertyEditor Editor => null;
        public IReadOnlyList<IValidator> Validations => [];
        public event EventHandler ValueChanged;
    }

    private sealed class Data(Property url) : IFunctionData
    {
        public IReadOnlyDictionary<string, IPropertyData> Properties => new Dictionary<string, IPropertyData> { ["Url"] = url };
        public IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths => new Dictionary<string, IExecutionPathData>();
        public ITypeReference Result => null;
        public RuntimeCharacteristics RuntimeCharacteristics => RuntimeCharacteristics.Default;
        public string Version => "1";
    }
}
