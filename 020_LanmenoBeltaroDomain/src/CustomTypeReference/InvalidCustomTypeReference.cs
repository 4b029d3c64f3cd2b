/*
 * Custom type reference for a type that cannot be resolved. It is never valid, has no properties,
 * and persists as just its qualified path. On reload, that path also becomes its ID and the source
 * of its display name.
 */
using Lanmeno.Beltaro.Interfaces.Persistence;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
    public class InvalidCustomTypeReference : CustomTypeReferenceBase, ICustomPersistence<string>
    {
        public InvalidCustomTypeReference()
        {
        }

        public InvalidCustomTypeReference(string id, string qualifiedPath)
        {
            Id = id;
            Name = GetFullName(qualifiedPath);
            QualifiedPath = qualifiedPath;
        }

        public override bool IsValid => false;

        public override string ObjectIdentifier => "InvalidCustom";

        public override IEnumerable<Interfaces.Plugin.Types.ITypeProperty> GetProperties() => Enumerable.Empty<Interfaces.Plugin.Types.ITypeProperty>();

        public string GetData(ISerializer serializer)
        {
            return QualifiedPath;
        }

        public void PopulateFromData(string data, ISerializer serializer)
        {
            // After a round trip Id equals QualifiedPath, even if the constructor was given a
            // different id.
            Id = data;
            Name = GetFullName(data);
            QualifiedPath = data;
        }
    }
}
