using System.Text.RegularExpressions;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.Beltaro.Domain.Tests;

/// <summary>
/// Small stand-ins for the services that the Beltaro compiler package registers at run time
/// (name rules, the type system, setting references), and a plugin function with one property.
/// </summary>
internal static class TestServices
{
    public static void Register()
    {
        var services = new Dictionary<Type, object>
        {
            [typeof(INameUtility)] = new NameUtility(),
            [typeof(ITypeReferenceFactory)] = new TypeReferenceFactory(),
            [typeof(ISettingReferenceExtractor)] = new SettingReferenceExtractor(),
        };
        Resolver.SetRegistration(type => services[type]);
    }

    private sealed class NameUtility : INameUtility
    {
        public string GetValidName(string name) => Regex.Replace(name, @"\W", "_");

        public bool IsNameValid(string name, out string errorMessage)
        {
            var valid = !string.IsNullOrEmpty(name) && GetValidName(name) == name;
            errorMessage = valid ? null : $"Invalid name [{name}].";
            return valid;
        }
    }

    private sealed class SettingReferenceExtractor : ISettingReferenceExtractor
    {
        public IReadOnlyList<SettingReference> ExtractReferences(string settingValue) =>
            Regex.Matches(settingValue ?? "", @"\{(\w+)\}").Select(m => new SettingReference(m.Value, m.Groups[1].Value)).ToList();
    }

    private sealed class TypeReferenceFactory : ITypeReferenceFactory
    {
        public ITypeReference CreateCompiled(Type type) => new TypeReference(type.Name, type, null, null);
        public ITypeReference CreateList(ITypeReference enumerableType) => new TypeReference("List", null, enumerableType, null);
        public ITypeReference CreateGenerated(params ITypeProperty[] properties) => new TypeReference(Guid.NewGuid().ToString("N"), null, null, properties);
        public ITypeProperty CreateTypeProperty(TypePropertyDetail detail) => new TypeProperty(detail.Id, detail.Name, detail.TypeReference, detail.Access);
        public ITypeReferenceBuilder CreateBuilder() => throw new NotSupportedException();
    }

    private sealed record TypeProperty(string Id, string Name, ITypeReference TypeReference, AccessType Access) : ITypeProperty
    {
        public string DisplayName => Name;
    }

    private sealed class TypeReference(string id, Type type, ITypeReference contentType, ITypeProperty[] properties) : ITypeReference
    {
        public string Id => id;
        public string Name => id;
        public bool IsResource => false;
        public bool IsCompiled => type != null;
        public bool IsEnumerable => contentType != null;
        public bool IsList => contentType != null;
        public bool IsGenerated => properties != null;
        public bool IsGenericType => false;
        public bool IsValid => true;
        public ITypeReference GetEnumerableContentType() => contentType;
        public ITypeReference GetGenericTypeDefinition() => null;
        public ITypeReference GetGenericArgument() => null;
        public ITypeReference MakeGeneric(ITypeReference typeArgument) => null;
        public Type GetUnderlyingType() => type;
        public IEnumerable<ITypeProperty> GetProperties() => properties ?? [];
        public ITypeProperty GetProperty(string name) => GetProperties().FirstOrDefault(p => p.Name == name);
        public bool Equals(ITypeReference other) => ReferenceEquals(this, other);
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

    public IFunctionDesigner CreateDesigner(IFunctionDesignerContext context, IFunctionData data) =>
        new Designer(context.TypeReferenceFactory.CreateCompiled(typeof(string)), data?.Properties["Url"].Value);

    public IFunctionCodeGenerator CreateCodeGenerator() => throw new NotSupportedException();
    public IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context) => data;

    public bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
    {
        updatedData = null;
        return false;
    }

    private sealed class Designer : IFunctionDesigner
    {
        private readonly Property url;

        public Designer(ITypeReference stringType, object value) => url = new Property(stringType) { Value = value };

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
