using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Implements the <see cref="ITypeDefinition"/> interface for a <see cref="CustomType"/>
    /// </summary>
    public partial class CustomTypeDefinition : ITypeDefinition
    {
        private readonly CustomType customType;
        private readonly IImmutableList<ImmutableTypeProperty> properties;

        /// <summary>
        /// Instantiate type definition from type
        /// </summary>
        public CustomTypeDefinition(CustomType customType)
        {
            this.customType = customType;
            // A snapshot taken at construction; later changes to the custom type's properties are
            // not reflected, so a new definition must be built. All properties are exposed as
            // ReadWrite.
            properties = customType.Properties
                .Select(c => new ImmutableTypeProperty(c.Id, c.Name, c.TypeReference, AccessType.ReadWrite))
                .ToImmutableList();
        }

        /// <summary>
        /// The ID of the type
        /// </summary>
        public string Id => customType.Id;

        /// <summary>
        /// The name of the type
        /// </summary>
        public string Name => customType.Name;

        /// <summary>
        /// The properties of the type as read-only references
        /// </summary>
        public IEnumerable<ImmutableTypeProperty> Properties => properties;
        /// <summary>
        /// Explicit implementation exposes the same snapshot through the interface's base property
        /// type.
        /// </summary>
        IEnumerable<ITypeProperty> ITypeDefinition.Properties => properties;

        /// <summary>
        /// The full qualified path of the type
        /// </summary>
        public string QualifiedPath => customType.QualifiedPath;
    }
}
