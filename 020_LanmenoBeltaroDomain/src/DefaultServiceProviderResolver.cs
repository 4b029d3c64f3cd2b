/*
 * Loads a type from an assembly-qualified name, constructs it with the given constructor arguments
 * and returns it as an IServiceProvider, through one shared resolver obtained from Instance.
 */
using System;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Service provider object resolver
    /// </summary>
    internal class DefaultServiceProviderResolver : IServiceProviderResolver
    {
        private static DefaultServiceProviderResolver instance;

        private DefaultServiceProviderResolver() { }

        /// <summary>
        /// Created on first access and kept afterwards; the private constructor leaves this as the
        /// only way to obtain one.
        /// </summary>
        public static DefaultServiceProviderResolver Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DefaultServiceProviderResolver();
                }
                return instance;
            }
        }

        /// <summary>
        /// Create an instance of the service provider object
        /// </summary>
        public IServiceProvider Create(string typeAssemblyQualifiedName, object[] additionalParameters = null)
        {
            Type type = Type.GetType(typeAssemblyQualifiedName);

            if (type == null)
                throw new Exception($"Cannot load type [{typeAssemblyQualifiedName}].");

            // Null arguments become an empty array, so the parameterless constructor runs. The
            // instance exists before the cast check, so construction happens even for a type that
            // then fails it.
            if (!(Activator.CreateInstance(type, additionalParameters ?? new object[] { }) is IServiceProvider instance))
                throw new Exception($"[{type.Name}] is not a service provider type.");

            return instance;
        }
    }
}
