using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Collects the method body that a service's code generator writes, and the assemblies that body needs.
    /// </summary>
    public class ServiceBuilder : IServiceBuilder
    {
        private readonly IServiceData serviceData;
        private readonly TypeResolver typeResolver;
        private readonly CodeDomHelpers helpers;
        private readonly StringBuilder methodBody = new StringBuilder();
        private readonly List<Assembly> assembliesToReference = new List<Assembly>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBuilder"/> class
        /// </summary>
        /// <param name="serviceData">The data of the service being generated.</param>
        /// <param name="typeResolver">Resolves the names of types used by the service.</param>
        /// <param name="helpers">Makes the identifiers of the method parameters.</param>
        public ServiceBuilder(IServiceData serviceData, TypeResolver typeResolver, CodeDomHelpers helpers)
        {
            this.serviceData = serviceData;
            this.typeResolver = typeResolver;
            this.helpers = helpers;
        }

        /// <summary>
        /// Gets the method body written so far.
        /// </summary>
        public string MethodBody => methodBody.ToString();

        /// <summary>
        /// Gets the assemblies that the method body needs.
        /// </summary>
        public IEnumerable<Assembly> AssembliesToReference => assembliesToReference;

        /// <inheritdoc/>
        public void AddCode(string code)
        {
            methodBody.AppendLine(code);
        }

        /// <inheritdoc/>
        public void AddAssemblyReference(Type type)
        {
            if (!assembliesToReference.Contains(type.Assembly))
                assembliesToReference.Add(type.Assembly);
        }
    }
}
