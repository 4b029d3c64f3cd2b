using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Runtime.Tests
{
    /// <summary>
    /// The few services of the solution dependency package that the domain asks the resolver for
    /// while a solution is built, saved and loaded: name rules and generated types.
    /// </summary>
    internal sealed class CoreServices : INameUtility, ITypeReferenceFactory
    {
        public static void Register()
        {
            var services = new CoreServices();
            Resolver.SetRegistration(type => type.IsInstanceOfType(services) ? services : throw new InvalidOperationException($"{type.Name} is not registered."));
        }

        public string GetValidName(string name) => name;

        public bool IsNameValid(string name, out string errorMessage)
        {
            errorMessage = string.IsNullOrEmpty(name) ? "A name is required." : null;
            return errorMessage == null;
        }

        public ITypeReference CreateGenerated(params ITypeProperty[] properties) => new GeneratedType(properties);

        public ITypeProperty CreateTypeProperty(TypePropertyDetail detail) => new Property(detail.Id, detail.Name, detail.Name, detail.TypeReference, detail.Access);

        public ITypeReference CreateCompiled(Type type) => throw new NotSupportedException();

        public ITypeReference CreateList(ITypeReference enumerableType) => throw new NotSupportedException();

        public ITypeReferenceBuilder CreateBuilder() => throw new NotSupportedException();

        private sealed record Property(string Id, string Name, string DisplayName, ITypeReference TypeReference, AccessType Access) : ITypeProperty;

        private sealed record GeneratedType(ITypeProperty[] Properties) : ITypeReference
        {
            public string Id => "Generated";
            public string Name => "Generated";
            public bool IsResource => false;
            public bool IsCompiled => false;
            public bool IsEnumerable => false;
            public bool IsList => false;
            public bool IsGenerated => true;
            public bool IsGenericType => false;
            public bool IsValid => true;
            public ITypeReference GetEnumerableContentType() => null;
            public ITypeReference GetGenericTypeDefinition() => null;
            public ITypeReference GetGenericArgument() => null;
            public ITypeReference MakeGeneric(ITypeReference typeArgument) => throw new NotSupportedException();
            public Type GetUnderlyingType() => null;
            public IEnumerable<ITypeProperty> GetProperties() => Properties;
            public ITypeProperty GetProperty(string name) => Properties.FirstOrDefault(p => p.Name == name);
            public bool Equals(ITypeReference other) => ReferenceEquals(this, other);
        }
    }
}
