using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// Builds a generated type. The type exists, with its id, from the start, so a property added with another
    /// builder (or this one) refers to that builder's type before it is finished, and types that refer to each other
    /// can be built.
    /// </summary>
    public class GeneratedTypeBuilder : ITypeReferenceBuilder
    {
        private readonly List<ITypeProperty> properties = new List<ITypeProperty>();
        private readonly GeneratedTypeReference typeReference = new GeneratedTypeReference(new ITypeProperty[0]);

        public void AddProperty(ITypeProperty property)
        {
            properties.Add(property);
        }

        /// <summary>
        /// The given builder must be one this factory created.
        /// </summary>
        public void AddProperty(string name, ITypeReferenceBuilder typeBuilder, bool isList, AccessType access)
        {
            ITypeReference propertyType = ((GeneratedTypeBuilder)typeBuilder).typeReference;
            if (isList)
                propertyType = new ListTypeReference(propertyType);

            properties.Add(new TypeProperty(name, name, propertyType, access));
        }

        public ITypeReference CreateTypeReference()
        {
            typeReference.SetProperties(properties);
            return typeReference;
        }
    }
}
