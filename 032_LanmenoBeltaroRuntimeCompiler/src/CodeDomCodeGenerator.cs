using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Generates CodeDom code ready for compilation from a project
    /// </summary>
    internal static class CodeDomCodeGenerator
    {
        /// <summary>
        /// Generates CodeDom code from a project
        /// </summary>
        /// <param name="codeDomProject">Information about project to generate code for</param>
        /// <param name="compileServices">Include services in the generation</param>
        /// <returns>CodeDom code</returns>
        internal static CodeCompileUnit GenerateCode(CodeDomProject codeDomProject, out string[] referencePaths, bool compileServices = true)
        {
            // Add the execute methods to each process
            AddExecuteMethods(codeDomProject);

            // Create the settings
            var customTypesNamespace = CreateSettings(codeDomProject);

            // Create the custom types
            var customTypesNameSpace = CreateCustomTypes(codeDomProject);

            // Create all the processes
            var processNameSpace = CreateProcesses(codeDomProject);

            // Services
            var servicesNameSpace = CreateServices(codeDomProject);

            // Pass our generated project to CodeDOM
            var compileUnit = new CodeCompileUnit();

            // Collects the assembly references the project needs; the file paths come back through
            // the referencePaths out parameter.
            var allReferences = new Assemblies(codeDomProject);

            // Add references for external assemblies
            string[] refs;
            // refs holds the references handed to the compiler, while referencePaths is returned
            // to the caller for locating the assemblies.
            allReferences.GetAllReferences(out refs, out referencePaths);
            compileUnit.ReferencedAssemblies.AddRange(refs);

            // Add imports to a new namespace so that compilation results aren't affected by them:
            // "The compiler assumes the first namespace encountered in the source code to be the primary namespace for the assembly, and keeps a record of that namespace as the default one for the assembly."
            var importsNamespace = new CodeNamespace();
            importsNamespace.Imports.Add(new CodeNamespaceImport("System"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("System.Xml"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("System.Xml.Serialization"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("System.Linq"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("System.Collections"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("Lanmeno.Beltaro.Runtime.SDK"));
            importsNamespace.Imports.Add(new CodeNamespaceImport("Lanmeno.Beltaro.Plugin.Common.CodeGeneration"));

            // Add all namespaces to the compile unit ready for compilation
            compileUnit.Namespaces.Add(importsNamespace);
            // Settings come before custom types and processes, because processes refer to the
            // settings class by its full name.
            compileUnit.Namespaces.Add(customTypesNamespace);
            compileUnit.Namespaces.Add(customTypesNameSpace);
            compileUnit.Namespaces.Add(processNameSpace);

            // When services are left out, their namespace is still built above but never joins the
            // compile unit, so service classes are not compiled.
            if (compileServices)
                compileUnit.Namespaces.Add(servicesNameSpace);

            return compileUnit;
        }

        /// <summary>
        /// Population order matters: settings first, because processes and services read
        /// Parent.Settings when building fields, constructors and default variables. A null
        /// typesToProcess, or one with no entry for this project's name, means everything is
        /// populated.
        /// </summary>
        internal static CodeDomProject GetCodeDomProject(Project project, CodeDomSolution parent, Dictionary<string, List<string>> typesToProcess = null)
        {
            // Create the code dom project
            var codeDomProject = new CodeDomProject(project, parent);

            // Populate the settings
            PopulateSettings(codeDomProject, parent.Solution.Settings);

            // Populate all types
            PopulateCustomTypes(codeDomProject);

            // Populate all the processes
            string processNameSpace = PopulateProcesses(codeDomProject, typesToProcess);

            // Populate the services
            PopulateServices(codeDomProject, processNameSpace, typesToProcess);

            return codeDomProject;
        }

        /// <summary>
        /// Populates a project with types
        /// </summary>
        /// <param name="codeDomProject">Project to populate</param>
        private static void PopulateCustomTypes(CodeDomProject codeDomProject)
        {
            // Go through each of the types and generate a type declaration for them
            foreach (var customType in codeDomProject.BeltaroProject.AllCustomTypes)
            {
                // Registers each custom type with the resolver before any process is built, so
                // process input and output types can be resolved by name.
                codeDomProject.TypeResolver.AddCustomTypeReference(customType);
            }
        }

        /// <summary>
        /// Creates the namespace for all custom types in a project
        /// </summary>
        /// <param name="codeDomProject">Project to use for custom types</param>
        /// <returns>CodeDom namespace for creating custom types for project</returns>
        private static CodeNamespace CreateCustomTypes(CodeDomProject codeDomProject)
        {
            // If no custom types then return an empty namespace
            if (codeDomProject.CustomTypeDeclarations.Count == 0)
            {
                // An unnamed empty namespace adds nothing to the compiled output, but it keeps the
                // compile unit's namespace layout the same every time.
                return new CodeNamespace();
            }

            // Add each type to the namespace
            var customTypesNamespace = new CodeNamespace(codeDomProject.CustomTypesNamespace);
            // Every declaration goes into one namespace, so each custom type name must be unique
            // within the project.
            customTypesNamespace.Types.AddRange(codeDomProject.CustomTypeDeclarations);

            // Return the new namespace
            return customTypesNamespace;
        }

        /// <summary>
        /// When typesToProcess has an entry for this project, only the events whose ids are listed
        /// get a process, and a service is created only when at least one of its events was listed.
        /// </summary>
        private static void PopulateServices(CodeDomProject codeDomProject, string processNameSpace, Dictionary<string, List<string>> typesToProcess)
        {
            string servicesNameSpace = codeDomProject.ServicesNamespace;

            // Create a fake set of variables to successfully call the first service method
            var variables = GetDefaultVariables(codeDomProject);

            // The entry is looked up by project name, so a project missing from the dictionary is
            // fully generated, not skipped.
            if(typesToProcess != null && typesToProcess.ContainsKey(codeDomProject.BeltaroProject.Name))
            {
                // Go through each service
                foreach (var service in codeDomProject.BeltaroProject.AllServices)
                {
                    // Services methods each have their own process, starting at the method' operation order
                    bool methodUpdated = false;

                    foreach (var method in service.Events)
                    {
                        if (typesToProcess[codeDomProject.BeltaroProject.Name].Contains(method.Id))
                        {
                            // Event processes share the dictionary keyed by id with ordinary
                            // processes, so a duplicate id throws when it is added.
                            AddCodeDomProcessToProject(method, codeDomProject, processNameSpace);

                            methodUpdated = true;
                        }
                    }

                    // A service with no listed events is left out completely, including its
                    // assembly references.
                    if (methodUpdated)
                    {
                        // Create the service
                        CodeDomService codeDomService = new CodeDomService(servicesNameSpace, service, codeDomProject, variables);

                        // Add the service to the project
                        codeDomProject.Services.Add(service.Id, codeDomService);

                        // Add the assemblies referenced by the service
                        codeDomProject.Assemblies.AddRange((codeDomService).ReferencedAssemblies);
                    }
                }
            }
            else
            {
                // Go through each service
                foreach (var service in codeDomProject.BeltaroProject.AllServices)
                {
                    // Services methods each have their own process, starting at the method' operation order
                    foreach (var method in service.Events)
                    {
                        // Every event process is registered before its service is built, because
                        // the service is constructed against the project.
                        AddCodeDomProcessToProject(method, codeDomProject, processNameSpace);
                    }

                    // Create the service
                    CodeDomService codeDomService = new CodeDomService(servicesNameSpace, service, codeDomProject, variables);

                    // Add the service to the project
                    codeDomProject.Services.Add(service.Id, codeDomService);

                    // Add the assemblies referenced by the service
                    codeDomProject.Assemblies.AddRange((codeDomService).ReferencedAssemblies);
                }
            }
        }

        /// <summary>
        /// Builds one class per registered service; the namespace is empty when there are none.
        /// </summary>
        private static CodeNamespace CreateServices(CodeDomProject codeDomProject)
        {
            // If no services then return an empty namespace
            if (codeDomProject.Services.Count == 0)
            {
                return new CodeNamespace();
            }

            var servicesNamespace = new CodeNamespace(codeDomProject.ServicesNamespace);

            // Add each service definition to namespace
            foreach (var codeDomService in codeDomProject.Services)
            {
                servicesNamespace.Types.Add(codeDomService.Value.ServiceClass);
            }

            // Return the namespace
            return servicesNamespace;
        }

        /// <summary>
        /// Returns the processes namespace so that service event processes land in the same
        /// namespace as ordinary processes.
        /// </summary>
        private static string PopulateProcesses(CodeDomProject codeDomProject, Dictionary<string, List<string>> typesToProcess)
        {
            string processNameSpace = codeDomProject.ProcessesNamespace;
            // Initially all processes are processed
            IEnumerable<Process> processesToProcess = codeDomProject.BeltaroProject.AllProcesses;
            // Unless typesToProcess specify that processes should be filtered
            if(typesToProcess != null && typesToProcess.ContainsKey(codeDomProject.BeltaroProject.Name))
            {
                // The filter is lazy, so it runs while the loop below iterates; a listed id that
                // matches no process is simply ignored.
                processesToProcess = processesToProcess.Where(proc => typesToProcess[codeDomProject.BeltaroProject.Name].Contains(proc.Id));
            }

            // Go through each process
            foreach (var process in processesToProcess)
            {
                // Processes.Add throws on a duplicate process id.
                AddCodeDomProcessToProject(process, codeDomProject, processNameSpace);
            }

            return processNameSpace;
        }

        private static void AddCodeDomProcessToProject(ServiceEvent eventData, CodeDomProject codeDomProject, string nameSpace)
        {
            // Create the process class
            CodeDomProcess codeDomProcess = new CodeDomProcess(nameSpace, eventData, codeDomProject);

            // Add to the project
            codeDomProject.Processes.Add(eventData.Id, codeDomProcess);
        }

        /// <summary>
        /// Ordinary processes pass their own SingleInstance and web service flags; service events
        /// always pass false for both.
        /// </summary>
        private static void AddCodeDomProcessToProject(Process process, CodeDomProject codeDomProject, string nameSpace)
        {
            // Create the process class
            CodeDomProcess codeDomProcess = new CodeDomProcess(nameSpace, process, codeDomProject);

            // Add to the project
            codeDomProject.Processes.Add(process.Id, codeDomProcess);
        }

        /// <summary>
        /// Creates a namespace containing all components of a project
        /// </summary>
        /// <param name="codeDomProject">Project for which to create namespace</param>
        /// <returns>Namespace for the project</returns>
        private static CodeNamespace CreateProcesses(CodeDomProject codeDomProject)
        {
            // If no processes then return an empty namespace
            if (codeDomProject.Processes.Count == 0)
            {
                // An empty, unnamed namespace is returned when there are no processes;
                // AddExecuteMethods then also has nothing to do.
                return new CodeNamespace();
            }

            // Create namespace to hold project
            var definitionNamespace = new CodeNamespace(codeDomProject.ProcessesNamespace);

            // Add each component to namespace
            foreach (var codeDomProcess in codeDomProject.Processes)
            {
                // Execute methods must already be added to ProcessClass before this point;
                // GenerateCode calls AddExecuteMethods first for that reason.
                definitionNamespace.Types.Add(codeDomProcess.Value.ProcessClass);
            }

            // Return the namespace all code for this project will be added to
            return definitionNamespace;
        }

        /// <summary>
        /// Create CodeDom objects for each setting and add to project
        /// </summary>
        /// <param name="codeDomProject">Project for settings</param>
        /// <param name="settings">Settings to generate CodeDom objects for</param>
        private static void PopulateSettings(CodeDomProject codeDomProject, Lanmeno.Beltaro.Domain.Settings settings)
        {
            // Populate our CodeDOM objects
            foreach (Lanmeno.Beltaro.Domain.Setting setting in settings)
            {
                // Create the setting
                var codeDomSetting = new CodeDomSetting(setting);

                // Add the component to the project
                codeDomProject.Settings.Add(codeDomSetting.Id, codeDomSetting);
            }
        }

        /// <summary>
        /// Creates the settings namespace for a project
        /// </summary>
        /// <param name="codeDomProject">Project to create settings for</param>
        /// <returns>Namespace containing settings for the project</returns>
        private static CodeNamespace CreateSettings(CodeDomProject codeDomProject)
        {
            // With no settings, processes declare no settings field, so no settings class is
            // generated either.
            if (codeDomProject.Settings.Count == 0)
            {
                return new CodeNamespace();
            }

            // The generated class passes the runtime setting values together with its own defaults
            // to the ResolvedSettingValues base.
            var definition = new CodeTypeDeclaration(CodeDomClassHelpers.SettingsClassName);
            definition.IsClass = true;
            definition.BaseTypes.Add(typeof(ResolvedSettingValues));

            // Set the constructor to populate default setting values
            var constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public;
            constructor.Parameters.Add(new CodeParameterDeclarationExpression(typeof(SettingValues), "settingValues"));
            constructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("settingValues"));
            // Calls the static GetDefaultSettings on the generated class itself, so each
            // constructor gets a fresh dictionary of defaults.
            constructor.BaseConstructorArgs.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(CodeDomClassHelpers.SettingsClassName), "GetDefaultSettings"));
            definition.Members.Add(constructor);

            // Add a method to return the default setting values
            definition.Members.Add(CreateGetDefaultSettingsMethod(codeDomProject.Settings.Values.Select(s => s.Setting)));
            
            // Populate our CodeDOM objects
            foreach (var setting in codeDomProject.Settings.Values)
            {
                // Add the setting
                definition.Members.Add(setting.Property);
            }

            // Return the namespace all code for this project will be added to
            return new CodeNamespace(codeDomProject.SettingsNamespace) { Types = { definition } };
        }

        /// <summary>
        /// Creates a method to return a dictionary of each setting's default value
        /// </summary>
        /// <param name="settings">The settings to create default values for</param>
        /// <returns>The CodeDom method for getting default setting values</returns>
        private static CodeMemberMethod CreateGetDefaultSettingsMethod(IEnumerable<Setting> settings)
        {
            // The dictionary is keyed by setting name, so two settings with the same name make the
            // generated Add throw at runtime.
            var dictionaryType = new CodeTypeReference(typeof(Dictionary<string, object>));
            var method = new CodeMemberMethod() { Name = "GetDefaultSettings", Attributes = MemberAttributes.Private | MemberAttributes.Static, ReturnType = dictionaryType };
            method.Statements.Add(new CodeVariableDeclarationStatement(dictionaryType, "values", new CodeObjectCreateExpression(dictionaryType)));
            foreach (var setting in settings)
                method.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("values"), "Add", new CodePrimitiveExpression(setting.Name), TypeReferenceHelpers.CreateValue(setting.TypeReference, false, null, setting.DefaultValue)));
            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("values")));

            return method;
        }

        /// <summary>
        /// Adds the execute method to each process of the project
        /// </summary>
        /// <param name="codeDomProject">Project whose processes get the execute method</param>
        private static void AddExecuteMethods(CodeDomProject codeDomProject)
        {
            // Create a fake set of variables to successfully call the first process
            var variables = GetDefaultVariables(codeDomProject);

            // Go through each process and add the execute method
            foreach (var codeDomProcess in codeDomProject.Processes)
            {
                // Default variables come from the settings only, so every process's execute method
                // is generated against the same starting variable set.
                codeDomProcess.Value.ProcessClass.Members.Add(CodeDomProcessExecute.CreateExecuteMethod(codeDomProcess.Value, variables));
            }
        }

        /// <summary>
        /// Builds a variable set from the project settings alone, used to generate the first
        /// process or service method.
        /// </summary>
        private static CodeDomVariableDictionary GetDefaultVariables(CodeDomProject project)
        {
            return new CodeDomVariableDictionary(project.Settings.Values);
        }
    }
}
