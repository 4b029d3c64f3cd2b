using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// The properties of a generated type as the types file of the item that generated it stores them:
    /// {"Type": "Generated", "Value": {"Id": ..., "Properties": [{"Id", "Name", "Type", "Access"}, ...]}}.
    /// </summary>
    public class GeneratedTypeDefinition : ITypeDefinition, ICustomPersistence<GeneratedTypeDefinitionData>
    {
        private List<ITypeProperty> properties;

        /// <summary>
        /// Used by the persistence, which then populates the definition from its data.
        /// </summary>
        private GeneratedTypeDefinition()
        {
            properties = new List<ITypeProperty>();
        }

        public GeneratedTypeDefinition(string id, IEnumerable<ITypeProperty> properties)
        {
            Id = id;
            this.properties = properties.ToList();
        }

        public string ObjectIdentifier => "Generated";

        public string Id { get; private set; }

        /// <summary>
        /// A generated type has no name of its own, so it goes by its id.
        /// </summary>
        public string Name => Id;

        public IEnumerable<ITypeProperty> Properties => properties;

        public GeneratedTypeDefinitionData GetData(ISerializer serializer)
        {
            return new GeneratedTypeDefinitionData
            {
                Id = Id,
                Properties = properties.Select(p => new GeneratedTypePropertyData { Id = p.Id, Name = p.Name, Type = p.TypeReference, Access = p.Access }).ToArray()
            };
        }

        /// <summary>
        /// A property stored without an id takes its name as id.
        /// </summary>
        public void PopulateFromData(GeneratedTypeDefinitionData data, ISerializer serializer)
        {
            Id = data.Id;
            properties = data.Properties.Select(p => (ITypeProperty)new TypeProperty(p.Id ?? p.Name, p.Name, p.Type, p.Access)).ToList();
        }
    }

    /// <summary>
    /// The stored form of a <see cref="GeneratedTypeDefinition"/>.
    /// </summary>
    public sealed class GeneratedTypeDefinitionData
    {
        public string Id { get; set; }

        public GeneratedTypePropertyData[] Properties { get; set; }
    }

    /// <summary>
    /// The stored form of one property of a generated type; a property stored without access can be read and written.
    /// </summary>
    public sealed class GeneratedTypePropertyData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public ITypeReference Type { get; set; }

        public AccessType Access { get; set; } = AccessType.ReadWrite;
    }
}
