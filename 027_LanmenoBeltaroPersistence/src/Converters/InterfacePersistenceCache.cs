using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Interfaces.Persistence;

namespace Lanmeno.Beltaro.Persistence.Converters
{
    /// <summary>
    /// The custom persistence types registered for each interface: every concrete class of a
    /// registered assembly that implements the interface and <see cref="ICustomPersistence{T}"/>,
    /// with the data type it persists and the object identifier it is stored under.
    /// </summary>
    internal static class InterfacePersistenceCache
    {
        private static class Cache<InterfaceType>
        {
            public static readonly ConcurrentDictionary<Type, Type> PersistedDataTypes = new ConcurrentDictionary<Type, Type>();
            public static readonly ConcurrentDictionary<string, Type> PersistenceTypes = new ConcurrentDictionary<string, Type>();
        }

        public static void RegisterTypes<InterfaceType>(Assembly assembly)
        {
            var persistenceTypes = assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(InterfaceType).IsAssignableFrom(t))
                .Select(t => (Type: t, DataType: GetPersistedDataType(t)))
                .Where(t => t.DataType != null);

            foreach (var (type, dataType) in persistenceTypes)
            {
                Cache<InterfaceType>.PersistedDataTypes[type] = dataType;

                // The identifier is an instance property, so it is read from a fresh instance, as the
                // converter does when it reads data. A null identifier is stored without one.
                var objectIdentifier = (string)type.GetProperty(nameof(ICustomPersistence<object>.ObjectIdentifier))
                    ?.GetValue(Activator.CreateInstance(type, nonPublic: true));
                if (objectIdentifier != null)
                    Cache<InterfaceType>.PersistenceTypes[objectIdentifier] = type;
            }
        }

        public static bool ContainsPersistenceType<InterfaceType>(Type persistenceType)
            => Cache<InterfaceType>.PersistedDataTypes.ContainsKey(persistenceType);

        public static Type GetPersistedDataType<InterfaceType>(Type persistenceType)
            => Cache<InterfaceType>.PersistedDataTypes.TryGetValue(persistenceType, out var dataType) ? dataType : null;

        public static Type GetPersistenceType<InterfaceType>(string objectIdentifier)
            => objectIdentifier != null && Cache<InterfaceType>.PersistenceTypes.TryGetValue(objectIdentifier, out var type) ? type : null;

        /// <summary>
        /// The T of the <see cref="ICustomPersistence{T}"/> that a type implements, or null.
        /// </summary>
        internal static Type GetPersistedDataType(Type type)
            => type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICustomPersistence<>))?.GetGenericArguments()[0];
    }
}
