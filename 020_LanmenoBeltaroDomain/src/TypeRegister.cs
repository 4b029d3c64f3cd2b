using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Creates type references for the item that owns it and records the IDs of the types it
    /// generates, so that those types can be saved and loaded with the item.
    /// </summary>
    public sealed class TypeRegister : ITypeReferenceFactory
    {
        private readonly ITypeReferenceFactory typeReferenceFactory;
        private readonly HashSet<string> generatedIds = new HashSet<string>();

        private TypeRegister(ITypeReferenceFactory typeReferenceFactory)
        {
            this.typeReferenceFactory = typeReferenceFactory;
        }

        /// <summary>
        /// The IDs of the types generated within the owning item.
        /// </summary>
        public IEnumerable<string> GeneratedIds => generatedIds;

        /// <summary>
        /// Creates an empty register over the registered type reference factory.
        /// </summary>
        public static TypeRegister Create()
        {
            return new TypeRegister(Resolver.Get<ITypeReferenceFactory>());
        }

        /// <summary>
        /// Records the given IDs as types generated within the owning item, such as those loaded
        /// with it.
        /// </summary>
        public void UpdateGeneratedIds(IEnumerable<string> ids)
        {
            generatedIds.UnionWith(ids);
        }

        public ITypeReference CreateCompiled(Type type)
        {
            return typeReferenceFactory.CreateCompiled(type);
        }

        public ITypeReference CreateList(ITypeReference enumerableType)
        {
            return typeReferenceFactory.CreateList(enumerableType);
        }

        public ITypeReference CreateGenerated(params ITypeProperty[] properties)
        {
            return Register(typeReferenceFactory.CreateGenerated(properties));
        }

        public ITypeProperty CreateTypeProperty(TypePropertyDetail detail)
        {
            return typeReferenceFactory.CreateTypeProperty(detail);
        }

        public ITypeReferenceBuilder CreateBuilder()
        {
            return new TypeReferenceBuilder(this, typeReferenceFactory.CreateBuilder());
        }

        /// <summary>
        /// Creates a generated type with the properties of the given type, leaving out those with
        /// the given names.
        /// </summary>
        public ITypeReference CreateGeneratedExcludingProperties(ITypeReference typeReference, IEnumerable<string> propertyNames)
        {
            return CreateGenerated(typeReference.GetProperties().Where(p => !propertyNames.Contains(p.Name)).ToArray());
        }

        /// <summary>
        /// Creates a generated type with the properties of the given type, where the property with
        /// the given name takes the given type instead of its own.
        /// </summary>
        public ITypeReference CreateGeneratedReplacingProperty(ITypeReference typeReference, string propertyName, ITypeReference propertyType)
        {
            return CreateGenerated(typeReference.GetProperties()
                .Select(p => p.Name == propertyName ? CreateTypeProperty(new TypePropertyDetail(p.Id, p.Name, propertyType, p.Access)) : p)
                .ToArray());
        }

        private ITypeReference Register(ITypeReference typeReference)
        {
            generatedIds.Add(typeReference.Id);
            return typeReference;
        }

        /// <summary>
        /// Records the type that the wrapped builder creates.
        /// </summary>
        private sealed class TypeReferenceBuilder : ITypeReferenceBuilder
        {
            private readonly TypeRegister typeRegister;
            private readonly ITypeReferenceBuilder builder;

            public TypeReferenceBuilder(TypeRegister typeRegister, ITypeReferenceBuilder builder)
            {
                this.typeRegister = typeRegister;
                this.builder = builder;
            }

            public void AddProperty(ITypeProperty property)
            {
                builder.AddProperty(property);
            }

            public void AddProperty(string name, ITypeReferenceBuilder typeBuilder, bool isList, AccessType access)
            {
                // The factory's builder is handed the builder it created itself.
                builder.AddProperty(name, typeBuilder is TypeReferenceBuilder typeReferenceBuilder ? typeReferenceBuilder.builder : typeBuilder, isList, access);
            }

            public ITypeReference CreateTypeReference()
            {
                return typeRegister.Register(builder.CreateTypeReference());
            }
        }
    }
}
