using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represente a CodeDOM-based service
    /// </summary>
    public class CodeDomService
    {
        /// <summary>
        /// Supplies the method body and the assemblies it needs; it is only invoked inside Build.
        /// </summary>
        private ServiceCodeGenerator serviceCodeGenerator;
        private IServiceData serviceData;
        private TypeResolver typeResolver;

        /// <summary>
        /// The parameter list and the generated body both create identifiers through this one
        /// helper instance.
        /// </summary>
        private CodeDomHelpers helpers = new CodeDomHelpers();

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeDomService"/> class
        /// </summary>
        /// <param name="serviceCodeGenerator">The code generator for the service</param>
        /// <param name="serviceData">The service data</param>
        /// <param name="typeResolver">The type resolver</param>
        public CodeDomService(ServiceCodeGenerator serviceCodeGenerator, IServiceData serviceData, TypeResolver typeResolver)
        {
            this.serviceCodeGenerator = serviceCodeGenerator;
            this.serviceData = serviceData;
            this.typeResolver = typeResolver;
        }

        /// <summary>
        /// Builds the service
        /// </summary>
        /// <param name="referencedAssemblies">Referenced assemblies</param>
        /// <returns>The service</returns>
        public CodeMemberMethod Build(out IEnumerable<Assembly> referencedAssemblies)
        {
            // Initialise the code generator
            var codeGenBody = new CodeMemberMethod
            {
                // Use the main method body
                Statements = { GetMethodBody(out referencedAssemblies) }
            };

            // Add the script parameters
            codeGenBody.Parameters.AddRange(GetParameters());

            // Set the output
            codeGenBody.ReturnType = new CodeTypeReference(typeof(IService));

            // Return the code generator
            return codeGenBody;
        }

        /// <summary>
        /// The generated body is a single raw snippet, so it is never checked or rewritten by
        /// CodeDOM and has to be valid C# by itself.
        /// </summary>
        private CodeStatement GetMethodBody(out IEnumerable<Assembly> referencedAssemblies)
        {
            // Create the service builder
            var serviceBuilder = new ServiceBuilder(serviceData, typeResolver, helpers);

            // Perform the code generation
            serviceCodeGenerator.GenerateCode(serviceBuilder);

            // Save the assemblies to reference
            referencedAssemblies = serviceBuilder.AssembliesToReference;

            // Return the method body as a code snippet
            return new CodeSnippetStatement(serviceBuilder.MethodBody);
        }

        /// <summary>
        /// Every property whose ValueUsage is not DesignOnly becomes a parameter, sorted by identifier
        /// so the parameter order does not depend on dictionary order.
        /// </summary>
        private CodeParameterDeclarationWrapper[] GetParameters()
        {
            // Get the values to be provided as parameters
            var properties = serviceData.Properties.Values.Where(x => x.ValueUsage != ValueUseOption.DesignOnly).ToList();

            // The type name is resolved twice, once for the parameter type and once for
            // PropertyTypeName; both resolutions go to the same resolver, which also records the
            // types that later need helper classes. If two property names map to the same
            // identifier, the method gets duplicate parameter names and fails to compile.
            return properties.Select(prop => new CodeParameterDeclarationWrapper
            {
                // Add a parameter
                Name = helpers.CreateValidIdentifier(prop.Name),
                Type = new CodeTypeReference(typeResolver.GetTypeName(prop.TypeReference)),
                PropertyName = prop.Name,
                PropertyTypeName = typeResolver.GetTypeName(prop.TypeReference),
                PropertyValue = prop.Value
            }).OrderBy(x => x.Name).ToList().ToArray();
        }
    }
}
