namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// What is needed to create a type property through <see cref="ITypeReferenceFactory.CreateTypeProperty"/>.
    /// Without an id, the name is the id.
    /// </summary>
    public sealed class TypePropertyDetail
    {
        public TypePropertyDetail(string name, ITypeReference typeReference, AccessType access)
            : this(name, name, typeReference, access)
        {
        }

        public TypePropertyDetail(string id, string name, ITypeReference typeReference, AccessType access)
        {
            Id = id;
            Name = name;
            TypeReference = typeReference;
            Access = access;
        }

        public string Id { get; }

        public string Name { get; }

        public ITypeReference TypeReference { get; }

        public AccessType Access { get; }
    }
}
