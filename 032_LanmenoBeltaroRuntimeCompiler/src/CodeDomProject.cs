using System.Collections.Generic;
using System.CodeDom;
using System.Reflection;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A reference to the code DOM equivalent for project
    /// </summary>
    internal class CodeDomProject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project">The Beltaro project</param>
        /// <param name="parent">The parent solution</param>
        public CodeDomProject(Project project, CodeDomSolution parent)
        {
            // Parent links back to the solution, and RunProcessGenerator uses that link to find
            // processes in other projects.
            Parent = parent;
            BeltaroProject = project;
            this.Assemblies = new List<Assembly>();
            Settings = new Dictionary<string, CodeDomSetting>();
            Processes = new Dictionary<string, CodeDomProcess>();
            Services = new Dictionary<string, CodeDomService>();
            // All four namespaces share one sanitized prefix built from the project name, so two
            // projects whose names sanitize to the same identifier would produce clashing
            // namespaces.
            this.SettingsNamespace = CodeDomHelpers.Instance.CreateValidIdentifier(project.Name) + ".Settings";
            this.CustomTypesNamespace = CodeDomHelpers.Instance.CreateValidIdentifier(project.Name) + ".CustomTypes";
            this.ProcessesNamespace = CodeDomHelpers.Instance.CreateValidIdentifier(project.Name) + ".Processes";
            this.ServicesNamespace = CodeDomHelpers.Instance.CreateValidIdentifier(project.Name) + ".Services";
            // The type resolver shares this collection rather than holding a copy, so custom types
            // added later are visible to it.
            this.CustomTypeDeclarations = new CodeTypeDeclarationCollection();
            // Must come after CustomTypeDeclarations and CustomTypesNamespace are set, because
            // both are passed to the resolver.
            this.TypeResolver = new TypeResolver(this.CustomTypeDeclarations, this.CustomTypesNamespace);
        }

        /// <summary>
        /// Gets the Beltaro project
        /// </summary>
        public Project BeltaroProject { get; private set; }

        /// <summary>
        /// Gets the list of assemblies referenced by the project
        /// </summary>
        public List<Assembly> Assemblies { get; private set; }

        /// <summary>
        /// Gets the collection of references to Beltaro settings in the project
        /// </summary>
        public IDictionary<string, CodeDomSetting> Settings { get; private set; }

        /// <summary>
        /// Gets the collection of references to Beltaro custom type declarations in the project
        /// </summary>
        public CodeTypeDeclarationCollection CustomTypeDeclarations { get; private set; }

        /// <summary>
        /// Gets the collection of references to Beltaro processes in the project
        /// </summary>
        public IDictionary<string, CodeDomProcess> Processes { get; private set; }

        /// <summary>
        /// Gets the collection of references to Beltaro services in the project
        /// </summary>
        public IDictionary<string, CodeDomService> Services { get; private set; }

        /// <summary>
        /// Gets the type resolver for this project
        /// </summary>
        public TypeResolver TypeResolver { get; private set; }

        /// <summary>
        /// Gets a reference to the parent solution object
        /// </summary>
        public CodeDomSolution Parent { get; private set; }

        /// <summary>
        /// Gets the namespace in which the project settings will be generated
        /// </summary>
        public string SettingsNamespace { get; private set; }

        /// <summary>
        /// Gets the namespace in which the project custom type declarations will be generated
        /// </summary>
        public string CustomTypesNamespace { get; private set; }

        /// <summary>
        /// Gets the namespace in which the project processes will be generated
        /// </summary>
        public string ProcessesNamespace { get; private set; }

        /// <summary>
        /// Gets the namespace in which the project services will be generated
        /// </summary>
        public string ServicesNamespace { get; private set; }
    }
}
