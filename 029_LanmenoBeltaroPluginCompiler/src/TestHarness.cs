using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represents a code generation class (e.g. for a plugin or function)
    /// </summary>
    public abstract class TestHarness
    {
        /// <summary>
        /// Every generated type goes into this namespace.
        /// </summary>
        protected string namespaceName;
        protected string typeName;
        protected string methodName;
        /// <summary>
        /// One resolver lasts for the whole life of the harness; the types it collects while
        /// building the method drive BuildReferencedTypes.
        /// </summary>
        protected TypeResolver typeResolver;
        /// <summary>
        /// Starts with the standard assemblies, and BuildMethod adds the ones the generated code
        /// needs.
        /// </summary>
        protected Assemblies referencedAssemblies;

        /// <summary>
        /// Builds the method that contains the function to be tested
        /// </summary>
        protected abstract CodeMemberMethod BuildMethod();

        /// <summary>
        /// Initializes a new instance of the <see cref="TestHarness"/> class
        /// </summary>
        /// <param name="namespaceName">The namespace of the test type</param>
        /// <param name="typeName">The name of the test type</param>
        /// <param name="methodName">The name of the method containing the function</param>
        protected TestHarness(string namespaceName, string typeName, string methodName)
        {
            this.namespaceName = namespaceName;
            this.typeName = typeName;
            this.methodName = methodName;

            // A new resolver created with a null argument.
            typeResolver = new TypeResolver(null);

            // Create a list of assemblies to reference and add the standard ones
            referencedAssemblies = GetStandardAssemblies();
        }

        /// <summary>
        /// Builds the required code
        /// </summary>
        /// <param name="referencedAssemblies">The assemblies to reference during compilation</param>
        public CodeNamespace Build(out IEnumerable<AssemblyReference> referencedAssemblies)
        {
            // The test type is built first so the resolver has collected every referenced type
            // before any helper class is made.
            var codeNamespace = new CodeNamespace
            {
                Name = namespaceName,
                Types = { BuildTestType() }
            };
            
            // If this is moved before BuildTestType, the helper classes for types used in the
            // method are left out.
            codeNamespace.Types.AddRange(BuildReferencedTypes());
            codeNamespace.Imports.AddRange(GetNamespaceImports());
            // References are read after BuildMethod, so they include the assemblies it added.
            referencedAssemblies = this.referencedAssemblies.References;

            return codeNamespace;
        }

        /// <summary>
        /// Builds the type that contains the method to be tested
        /// </summary>
        private CodeTypeDeclaration BuildTestType()
        {
            var testClass = new CodeTypeDeclaration
            {
                Name = typeName,
                IsClass = true,
                Members = { BuildMethod() }
            };
            return testClass;
        }

        /// <summary>
        /// Builds the required type declarations
        /// These are generated from types referenced within the code/data
        /// </summary>
        private CodeTypeDeclaration[] BuildReferencedTypes()
        {
            var codeDomReferences = new CodeDomReferences(typeResolver);
            return codeDomReferences.Build();
        }

        /// <summary>
        /// Gets a list of namespace imports
        /// </summary>
        /// <returns>The list of imports</returns>
        private CodeNamespaceImport[] GetNamespaceImports()
        {
            // Generated bodies are raw snippets, so they rely on these imports to use short names
            // such as IEnumerable and NextResult.
            return new[]
            {
                new CodeNamespaceImport("System"),
                new CodeNamespaceImport("System.Linq"),
                new CodeNamespaceImport("System.Collections"),
                new CodeNamespaceImport("System.Collections.Generic"),
                new CodeNamespaceImport("Lanmeno.Beltaro.Plugin.Common.CodeGeneration")
            };
        }

        /// <summary>
        /// Gets a list of standard assemblies to reference in functions
        /// </summary>
        private static Assemblies GetStandardAssemblies()
        {
            // System.Xml for the XML attributes, System.Core for LINQ, and the assembly that
            // defines NextResult.
            Assemblies references = new Assemblies();
            references.AddAssemblies(typeof(XmlTypeAttribute).Assembly);
            references.AddAssemblies(typeof(Enumerable).Assembly);
            references.AddAssemblies(typeof(NextResult).Assembly);
            return references;
        }
    }
}
