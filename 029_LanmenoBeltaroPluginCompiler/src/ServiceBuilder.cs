using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Collects the method body that a service's code generator writes, and the assemblies that body needs.
    /// </summary>
    public class ServiceBuilder : MethodBodyBuilder, IServiceBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBuilder"/> class
        /// </summary>
        /// <param name="serviceData">The data of the service being generated.</param>
        /// <param name="typeResolver">Resolves the names of types used by the service.</param>
        /// <param name="helpers">Makes the identifiers of the method parameters.</param>
        public ServiceBuilder(IServiceData serviceData, TypeResolver typeResolver, CodeDomHelpers helpers)
        {
        }
    }
}
