using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Serialization;

namespace Lanmeno.Beltaro.TestRunner.Api.Serialization.Json
{
    /// <summary>
    /// Serialization binder for use with Newtonsoft.Json. Unlike the default DefaultSerializationBinder, this binder does
    /// not output namespace or assembly name information when serializing a type to JSON. This makes the JSON more human readable,
    /// and gives a bit more flexibility when de-serializing into a proxy container type on the client-side.
    /// </summary>
    public class KnownTypesBinder : ISerializationBinder
    {
        public KnownTypesBinder(IEnumerable<Type> knownTypes)
        {
            KnownTypes = knownTypes;
        }

        public IEnumerable<Type> KnownTypes { get; }

        /// <summary>
        /// Matches on the simple type name only and ignores assemblyName. SingleOrDefault returns
        /// null for an unknown name and throws if two known types share a name, so known type names
        /// must be unique.
        /// </summary>
        public Type BindToType(string assemblyName, string typeName)
        {
            return KnownTypes.SingleOrDefault(knownType => knownType.Name == typeName);
        }

        /// <summary>
        /// Writes only the simple name, for example "TestFixture", so the name must round-trip
        /// through BindToType's known type list.
        /// </summary>
        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }
}
