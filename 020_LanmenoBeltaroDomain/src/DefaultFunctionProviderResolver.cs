/*
 * Loads a type from an assembly-qualified name, builds it by reflection and returns it as an
 * IFunctionProvider, all through one shared resolver reached via Instance.
 */
using System;
using IFunctionProvider = Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider.IFunctionProvider;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Function provider object resolver
    /// </summary>
    internal class DefaultFunctionProviderResolver : IFunctionProviderResolver
    {
        private static DefaultFunctionProviderResolver instance;

        private DefaultFunctionProviderResolver() { }

        /// <summary>
        /// Built on first read and reused afterwards; because the constructor is private, this is
        /// the only way to get a resolver.
        /// </summary>
        public static DefaultFunctionProviderResolver Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DefaultFunctionProviderResolver();
                }
                return instance;
            }
        }

        /// <summary>
        /// Create an instance of the function provider object
        /// </summary>
        public IFunctionProvider Create(string typeAssemblyQualifiedName, object[] additionalParameters = null)
        {
            Type type = Type.GetType(typeAssemblyQualifiedName);

            if (type == null)
                throw new Exception($"Cannot load type [{typeAssemblyQualifiedName}].");

            // A null argument list becomes an empty array, so the parameterless constructor is
            // used. The object is built before the interface check, so its constructor runs even
            // when the check then throws.
            if (!(Activator.CreateInstance(type, additionalParameters ?? Array.Empty<object>()) is IFunctionProvider instance))
                throw new Exception($"[{type.Name}] is not a function provider type.");

            return instance;
        }
    }
}
