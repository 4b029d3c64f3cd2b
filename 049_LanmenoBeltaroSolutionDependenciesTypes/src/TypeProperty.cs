using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// A property of a referenced type; it is shown under its name.
    /// </summary>
    public class TypeProperty : ITypeProperty
    {
        public TypeProperty(string id, string name, ITypeReference typeReference, AccessType access)
        {
            Id = id;
            Name = name;
            TypeReference = typeReference;
            Access = access;
        }

        public string Id { get; }

        public string Name { get; }

        public string DisplayName => Name;

        public ITypeReference TypeReference { get; }

        public AccessType Access { get; }
    }
}
