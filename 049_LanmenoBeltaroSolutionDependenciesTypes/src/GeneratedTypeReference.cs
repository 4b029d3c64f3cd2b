using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// A reference to a type made up of a set of properties, for which code is generated. Each one has its own id, so
    /// two generated types with the same properties are still two types. Only the id is persisted with the reference
    /// ("Generated:&lt;id&gt;"); the properties are saved as a <see cref="GeneratedTypeDefinition"/> in the types file
    /// of the item that generated it, and read back from there.
    /// </summary>
    public class GeneratedTypeReference : ITypeReference, ICustomPersistence<string>,
        IExtendedCustomPersistenceWriter<GeneratedTypeDefinition>, IExtendedCustomPersistenceReader<GeneratedTypeDefinition>
    {
        private List<ITypeProperty> properties;

        /// <summary>
        /// Used by the persistence, which then populates the reference from its data.
        /// </summary>
        private GeneratedTypeReference()
        {
            properties = new List<ITypeProperty>();
        }

        public GeneratedTypeReference(IEnumerable<ITypeProperty> properties)
        {
            Id = Guid.NewGuid().ToString("N");
            this.properties = properties.ToList();
        }

        public string ObjectIdentifier => "Generated";

        public string Id { get; private set; }

        /// <summary>
        /// Lists the property names, for example "{Number, Customer}".
        /// </summary>
        public string Name => "{" + string.Join(", ", properties.Select(p => p.Name)) + "}";

        public bool IsResource => false;

        public bool IsCompiled => false;

        public bool IsEnumerable => false;

        public bool IsList => false;

        public bool IsGenerated => true;

        public bool IsGenericType => false;

        public bool IsValid => true;

        public ITypeReference GetEnumerableContentType()
        {
            return null;
        }

        public ITypeReference GetGenericTypeDefinition()
        {
            return null;
        }

        public ITypeReference GetGenericArgument()
        {
            return null;
        }

        public ITypeReference MakeGeneric(ITypeReference typeArgument)
        {
            return null;
        }

        public Type GetUnderlyingType()
        {
            return null;
        }

        public IEnumerable<ITypeProperty> GetProperties()
        {
            return properties.AsReadOnly();
        }

        public ITypeProperty GetProperty(string name)
        {
            return properties.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Two generated references are equal when they refer to the same generated type.
        /// </summary>
        public bool Equals(ITypeReference other)
        {
            return other is GeneratedTypeReference generatedTypeReference && generatedTypeReference.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ITypeReference);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public string GetData(ISerializer serializer)
        {
            return Id;
        }

        public void PopulateFromData(string data, ISerializer serializer)
        {
            Id = data;
        }

        public GeneratedTypeDefinition GetExtendedData(ISerializer serializer)
        {
            return new GeneratedTypeDefinition(Id, properties);
        }

        public void PopulateFromExtendedData(GeneratedTypeDefinition data, ISerializer serializer)
        {
            properties = data.Properties.ToList();
        }

        /// <summary>
        /// Gives a type that a builder created before its properties were known the properties added to the builder.
        /// </summary>
        internal void SetProperties(IEnumerable<ITypeProperty> properties)
        {
            this.properties = properties.ToList();
        }
    }
}
