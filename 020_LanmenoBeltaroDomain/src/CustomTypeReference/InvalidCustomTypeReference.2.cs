/*
 * Stands in for a custom type that cannot be resolved. It reports itself invalid, exposes no
 * properties, and persists only its qualified path, which PopulateFromData reuses as the id, the
 * qualified path and the source of the display name.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
    public class InvalidCustomTypeReference : CustomTypeReferenceBase, ICustomPersistence<string>
	{
		public InvalidCustomTypeReference()
		{ }

        public InvalidCustomTypeReference(string id, string qualifiedPath)
        {
            Id = id;
            Name = GetFullName(qualifiedPath);
            QualifiedPath = qualifiedPath;
        }

        public override bool IsValid => false;
        public override string ObjectIdentifier => "InvalidCustom";

		public override IEnumerable<ITypeProperty> GetProperties()
		{
            return new ITypeProperty[0];
		}

		public string GetData(ISerializer serializer)
        {
			return QualifiedPath;
        }

        public void PopulateFromData(string data, ISerializer serializer)
        {
            // GetData stores only the path, so after a round trip Id equals QualifiedPath even if
            // the constructor was given a different id.
            Id = data;
			Name = GetFullName(data);
			QualifiedPath = data;
		}
    }
}
