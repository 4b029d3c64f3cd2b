using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.Converters;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Saves a Beltaro solution to the file system.
    /// </summary>
    public sealed class SolutionWriter
    {
        private readonly string solutionFolder;
        private readonly ISecretSaver secretPersistence;
        private readonly PluginManager pluginManager;
        private readonly SolutionDependencyManager solutionDependencyManager;
        private readonly IApplicationContext context;

        private readonly Serializer serializer;
        private readonly JsonITypeReferenceConverterWrite typeReferenceConverter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionWriter"/> class.
        /// </summary>
        /// <param name="solutionFolder">The full path to the solution folder.</param>
        /// <param name="secretPersistence">The secret persistence provider.</param>
        /// <param name="pluginManager">An instance of <see cref="PluginManager"/>.</param>
        /// <param name="solutionDependencyManager">An instance of <see cref="SolutionDependencyManager"/>.</param>
        /// <param name="context">An instance of <see cref="IApplicationContext"/>.</param>
        public SolutionWriter(string solutionFolder, ISecretSaver secretPersistence, PluginManager pluginManager, SolutionDependencyManager solutionDependencyManager, IApplicationContext context)
        {
            this.solutionFolder = solutionFolder;
            this.secretPersistence = secretPersistence ?? throw new ArgumentNullException(nameof(secretPersistence));
            this.pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
            this.solutionDependencyManager = solutionDependencyManager ?? throw new ArgumentNullException(nameof(solutionDependencyManager));
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            
            // The converter records every type reference it writes. Each writer method resets it
            // and then reads it back through SavedTypeReferences.
            typeReferenceConverter = new JsonITypeReferenceConverterWrite();
            serializer = new Serializer(typeReferenceConverter);
        }

        /// <summary>
        /// Saves a solution to the file system.
        /// </summary>
        /// <param name="solution">The solution to save. The solution must not be null.</param>
        public void Save(Solution solution)
        {
            var persistenceFolder = new PersistenceFolder(this.solutionFolder);
            // Everything below is written into the staging folder. Only CommitStagedSolution
            // publishes it, so an exception before that line leaves the committed solution as it
            // was.
            persistenceFolder.Prepare();
            // Items are written first because the solution model needs the names they were given.
            var itemPaths = SaveItemsInFolder(persistenceFolder.StagingFolderPath, solution.Items);
            var modelSolution = new Model.Solution
            {
                ApplicationVersion = this.context.Info.ApplicationVersion.ToString(),
                SolutionVersion = SolutionUpdater.Instance.CurrentSolutionVersion,
                Plugins = this.pluginManager.Plugins
                    .Select(p => new Model.PackageDependency(p.Identity.Id, p.Identity.Version.ToString()))
                    .OrderBy(x => x.Id)
                    .ToArray(),
                Dependencies = this.solutionDependencyManager.Dependencies
                    .Select(d => new Model.PackageDependency(d.Identity.Id, d.Identity.Version.ToString()))
                    .OrderBy(x => x.Id)
                    .ToArray(),
                Items = itemPaths.Values.ToArray()
            };
            // The solution name is the base of the root file name, so the file's location depends
            // on it.
            File.WriteAllText(Names.CreatePath(persistenceFolder.StagingFolderPath, solution.Name, "solution"), this.serializer.Serialize(modelSolution));
            // Settings come after the solution file but before the commit. Secret values go to the
            // secret saver at this point, outside the staging folder, so they are already stored
            // even if the commit then fails.
            SaveSettings(solution.Settings, persistenceFolder.StagingFolderPath);
            // This must stay last, after every file has been written into staging.
            persistenceFolder.CommitStagedSolution();
        }
        
        /// <summary>
        /// Saves a settings collection to the file system.
        /// </summary>
        /// <param name="settings">The settings collection to save. The settings collection must not be null.</param>
        /// <param name="folderPath">The full path to the folder in which to save.</param>
        private void SaveSettings(Settings settings, string folderPath)
        {
            SaveSettingsFile(settings, folderPath);
            SaveSecretSettings(settings);
        }

        /// <summary>
        /// Saves a settings collection to the settings file.
        /// </summary>
        /// <param name="settings">The settings collection to save. The settings collection must not be null.</param>
        /// <param name="folderPath">The full path to the folder in which to save the file.</param>
        private void SaveSettingsFile(Settings settings, string folderPath)
        {
            // An empty settings collection writes no settings file. Secret saving still runs, and
            // with no settings it does nothing.
            if (!settings.Any()) return;
            var persistenceSettings = ConvertSettingsToModel(settings);
            File.WriteAllText(Names.GetSettingsFileName(folderPath), this.serializer.Serialize(persistenceSettings));
        }

        /// <summary>
        /// Saves a collection of domain items to the specified folder.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="items">The collection of items to save. The collection may be empty but must not be null.</param>
        /// <returns>A mapping of domain identifiers to folder paths.</returns>
        /// <exception cref="NotSupportedException">Thrown if a domain item of an unsupported type is encountered.</exception>
        private Dictionary<string, string> SaveItemsInFolder(string rootFolder, IEnumerable<DomainItem> items)
        {
            // Create unique names for all items
            var uniqueNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var paths = new Dictionary<string, string>();

            foreach (var item in items)
            {
                // The name check ignores case, so "Main" and "main" count as the same name. The
                // set is created fresh for each SaveItemsInFolder call, so names only need to be
                // unique within one folder level.
                var name = Names.CreateUniqueName(item, name => uniqueNames.Contains(name));
                uniqueNames.Add(name);
                // Dictionary.Add throws ArgumentException if two items in the same collection
                // share an Id.
                paths.Add(item.Id, name);

                // Store in individual file
                var itemPath = Path.Combine(rootFolder, name);
                switch (item)
                {
                    // Store function in file
                    case Function function:
                        SaveFunction(itemPath, function);
                        break;

                    // Store test project in directory
                    case TestProject testProject:
                        SaveTestProject(itemPath, testProject);
                        break;
                    
                    // Store folder in directory
                    case Folder folder:
                        SaveFolder(itemPath, folder);
                        break;

                    // Store process in directory
                    case Process process:
                        SaveProcess(itemPath, process);
                        break;                      

                    // Store custom type in file
                    case CustomType customType:
                        SaveCustomType(itemPath, customType);
                        break;

                    // Store service in directory
                    case Service service:
                        SaveService(itemPath, service);
                        break;

                    // Store service event in directory
                    case ServiceEvent serviceEvent:
                        SaveServiceEvent(itemPath, serviceEvent);
                        break;

                    // Store service function in file
                    case ServiceFunction serviceFunction:
                        SaveServiceFunction(itemPath, serviceFunction);
                        break;

                    // Otherwise throw
                    default:
                        // An unknown item type stops the whole save. Files already written stay in
                        // staging and are not committed.
                        throw new NotSupportedException($"Type \"{item.GetType().FullName}\" not supported.");
                }
            }
            return paths;
        }

        /// <summary>
        /// Saves a function to a file.
        /// </summary>
        /// <param name="filePath">The full path to the file.</param>
        /// <param name="function">The function to save.</param>
        private void SaveFunction(string filePath, Function function)
        {
            // Reset must come right before serializing this function. SavedTypeReferences then
            // holds only the type references met while writing this file, and SaveTypes reads them
            // on the next line.
            typeReferenceConverter.Reset();
            File.WriteAllText(filePath, this.serializer.Serialize(Model.FunctionData.FromDomain(function.Data)));
            // The .types path appends to the full item path. For example, an item path "X" gives
            // "X.types".
            SaveTypes(filePath + ".types", function.TypeRegister, typeReferenceConverter.SavedTypeReferences);
        }

        /// <summary>
        /// Saves a folder to a directory.
        /// </summary>
        /// <param name="folderPath">The full path to the directory.</param>
        /// <param name="folder">The folder to save.</param>
        private void SaveFolder(string folderPath, Folder folder)
        {
            // The directory must exist before child items are written into it.
            Directory.CreateDirectory(folderPath);

            // Store all items in folder
            var itemPaths = SaveItemsInFolder(folderPath, folder.Items);

            // Store properties in hidden file
            var persistenceFolder = new Model.Folder
            {
                Id = folder.Id,
                Name = folder.Name,
                Items = itemPaths.Values.ToArray()
            };
            // The properties file is written after the children, because it lists the names they
            // were given.
            File.WriteAllText(Names.GetPropertiesPath(folderPath, folder), this.serializer.Serialize(persistenceFolder));
        }

        /// <summary>
        /// Saves a test project to a directory.
        /// </summary>
        /// <param name="testProjectPath">The full path to the directory.</param>
        /// <param name="testProject">The test project to save.</param>
        private void SaveTestProject(string testProjectPath, TestProject testProject)
        {
            Directory.CreateDirectory(testProjectPath);

            // Store all items in folder
            var itemPaths = SaveItemsInFolder(testProjectPath, testProject.Items);

            // Store properties in hidden file
            var persistenceTestProject = new Model.TestProject
            {
                Id = testProject.Id,
                Name = testProject.Name,
                Items = itemPaths.Values.ToArray()
            };
            // Written after the children for the same reason as in SaveFolder.
            File.WriteAllText(Names.GetPropertiesPath(testProjectPath, testProject), this.serializer.Serialize(persistenceTestProject));
        }

        /// <summary>
        /// Saves a process to a directory.
        /// </summary>
        /// <param name="folder">The full path to the directory.</param>
        /// <param name="process">The process to save.</param>
        private void SaveProcess(string folder, Process process)
        {
            Directory.CreateDirectory(folder);
            // Files are written for AllFunctions, but only the Functions tree goes into the
            // properties file. ConvertFunctionToModel looks up each nested function's path by Id
            // in itemPaths.
            var itemPaths = SaveItemsInFolder(folder, process.AllFunctions);

            // Store properties in hidden file
            var persistenceProcess = new Model.Process
            {
                Id = process.Id,
                Name = process.Name,
                SingleInstance = process.SingleInstance,
                Parameters = process.Parameters,
                Result = process.Result,
                Functions = process.Functions.Select(x => ConvertFunctionToModel(x, itemPaths)).ToArray(),
                ProcessType = process.ProcessType
            };
            var processFilePath = Names.GetPropertiesPath(folder, process);
            // Reset only after SaveItemsInFolder has run. The nested function saves reset the same
            // converter, so resetting earlier would let their references leak into this process's
            // .types file.
            typeReferenceConverter.Reset();
            File.WriteAllText(processFilePath, this.serializer.Serialize(persistenceProcess));
            // The .types file sits next to the properties file, with ".types" appended to the full
            // file name.
            SaveTypes(processFilePath + ".types", process.TypeRegister, typeReferenceConverter.SavedTypeReferences);
        }

        /// <summary>
        /// Saves a custom type to a file.
        /// </summary>
        /// <param name="path">The full path to the file.</param>
        /// <param name="customType">The custom type to save.</param>
        private void SaveCustomType(string path, CustomType customType)
        {
            // Custom types have no .types file. Their property type references are written inline
            // through the serializer.
            File.WriteAllText(path, this.serializer.Serialize(ConvertCustomTypeToModel(customType)));
        }

        /// <summary>
        /// Saves a service to a directory.
        /// </summary>
        /// <param name="folder">The full path to the directory.</param>
        /// <param name="service">The service to save.</param>
        private void SaveService(string folder, Service service)
        {
            Directory.CreateDirectory(folder);

            // Store events in sub folder
            var itemPaths1 = SaveItemsInFolder(folder, service.Events);

            // Store functions in sub folder
            var itemPaths2 = SaveItemsInFolder(folder, service.ServiceFunctions);
            
            // Store properties in hidden file
            var persistenceService = new Model.Service
            {
                Id = service.Id,
                Name = service.Name,
                ServiceType = ComponentHelpers.GetTypeNameToPersist(service, this.pluginManager),
                ServiceData = Model.ServiceData.FromDomain(service.Data),
                Events = itemPaths1.Values.ToArray(),
                ServiceFunctions = itemPaths2.Values.ToArray()
            };
            var propertiesFilePath = Names.GetPropertiesPath(folder, service);
            // Events and service functions are saved above and reset the shared converter
            // themselves. Resetting here keeps only the references written by the service
            // properties file.
            typeReferenceConverter.Reset();
            File.WriteAllText(propertiesFilePath, this.serializer.Serialize(persistenceService));
            SaveTypes(propertiesFilePath + ".types", service.TypeRegister, typeReferenceConverter.SavedTypeReferences);
        }

        /// <summary>
        /// Saves a service event to a directory.
        /// </summary>
        /// <param name="folder">The full path to the directory.</param>
        /// <param name="serviceEvent">The service event to save.</param>
        private void SaveServiceEvent(string folder, ServiceEvent serviceEvent)
        {
            Directory.CreateDirectory(folder);
            // Same split as in SaveProcess: AllFunctions are written to disk, and the Functions
            // tree references them by path.
            var itemPaths = SaveItemsInFolder(folder, serviceEvent.AllFunctions);

            // Store properties in hidden file
            var persistenceServiceEvent = new Model.ServiceEvent
            {
                Id = serviceEvent.Id,
                Name = serviceEvent.Name,
                PluginId = serviceEvent.PluginId,
                Functions = serviceEvent.Functions.Select(x => ConvertFunctionToModel(x, itemPaths)).ToArray(),
            };
            File.WriteAllText(Names.GetPropertiesPath(folder, serviceEvent), this.serializer.Serialize(persistenceServiceEvent));
        }   

        /// <summary>
        /// Saves a service function to a file.
        /// </summary>
        /// <param name="filePath">The full path to the file.</param>
        /// <param name="serviceFunction">The service function to save.</param>
        private void SaveServiceFunction(string filePath, ServiceFunction serviceFunction)
        {
            var persistenceServiceFunction = new Model.ServiceFunction
            {
                Id = serviceFunction.Id,
                Name = serviceFunction.Name,
                PluginId = serviceFunction.PluginId,
            };
            File.WriteAllText(filePath, this.serializer.Serialize(persistenceServiceFunction));
        }

        /// <summary>
        /// Saves all custom types (including sub types) that are referenced from any of the ones given to the file specified.
        /// </summary>
        /// <param name="filePath">The path of the file to write to.</param>
        /// <param name="typeRegister">The unflushed <see cref="TypeRegister"/> of the component type references are being written for.</param>
        /// <param name="writtenTypes">All custom type references that need to be serialised.</param>
        private void SaveTypes(string filePath, TypeRegister typeRegister, IEnumerable<ITypeReference> writtenTypes)
        {
            // Make sure custom types referenced from other custom types are also included based on our own reference cache, and pick the first of each type.
            var typesToSave = GetAllReferencedTypes(writtenTypes)
                .Join(typeRegister.GeneratedIds, referencedType => referencedType.Id, generatedId => generatedId, (referencedType, generatedId) => new { referencedType, generatedId })
                .GroupBy(c => c.referencedType.Id, c => c.referencedType)
                .Select(referenceTypeGroup => referenceTypeGroup.First());

            var persistenceTypeSources = new List<object>();

            // Write type sources to file.
            foreach (var typeReference in typesToSave)
            {
                // To allow plugins to hook into the persistence, the plugin can own and prepare the serialised version of the object as part of the GetExtendedData method.
                // We just need to know what type first before calling this method, so we can convert the data given to us back to its concrete type, and call it.
                var typeKindToRegister = typeReference.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IExtendedCustomPersistenceWriter<>))?.GetGenericArguments()[0];
                // The generic argument is null for references that do not implement
                // IExtendedCustomPersistenceWriter<>. IsAssignableFrom(null) returns false, so
                // those references are skipped.
                if (typeof(ITypeDefinition).IsAssignableFrom(typeKindToRegister))
                {
                    // GetExtendedData is found by name through reflection, so renaming that method
                    // on a writer type silently breaks it here. The writer gets a new Serializer
                    // that shares this serializer's options, and whatever it returns is stored
                    // as-is.
                    var serialisedValue = typeReference.GetType().GetMethod("GetExtendedData").Invoke(typeReference, new object[] { new Converters.Serializer(serializer.Options) });
                    persistenceTypeSources.Add(serialisedValue);
                }
            }

            // Protect against creating a file when there are no types which can store extended data... we shouldn't assume it was meant to make it empty.
            if (!persistenceTypeSources.Any())
                return;

            // And finally save the type sources
            File.WriteAllText(filePath, this.serializer.Serialize(persistenceTypeSources));
        }

        /// <summary>
        /// Converts a custom type from the domain layer to the persistence model.
        /// </summary>
        /// <param name="customType">The custom type.</param>
        /// <returns>The custom type persistence model.</returns>
        private Model.CustomType ConvertCustomTypeToModel(CustomType customType)
        {
            return new Model.CustomType
            {
                Id = customType.Id,
                Name = customType.Name,
                Properties = ConvertCustomTypePropertiesToModel(customType.Properties)
            };
        }

        /// <summary>
        /// Converts an array of custom type properties from the domain layer to the persistence model.
        /// </summary>
        /// <param name="customTypeProperties">The custom type properties.</param>
        /// <returns>The model custom type properties.</returns>
        private Model.CustomTypeProperty[] ConvertCustomTypePropertiesToModel(IEnumerable<Domain.CustomTypeProperty> customTypeProperties)
        {
            return customTypeProperties
                .Select(x => new Model.CustomTypeProperty
                {
                    Id = x.Id,
                    Name = x.Name,
                    Type = x.TypeReference
                })
                .ToArray();
        }

        /// <summary>
        /// Converts a function from the domain layer to the persistence model.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <param name="paths">A mapping of domain identifiers to folder paths.</param>
        /// <returns>The function persistence model.</returns>
        private Model.Function ConvertFunctionToModel(Function function, Dictionary<string, string> paths)
        {
            // Execution paths recurse back into ConvertFunctionToModel with the same paths map, so
            // nested functions must have been saved at this folder level too.
            var executionPaths = function.ExecutionPaths.Select(x => ConvertExecutionPathToModel(x, paths)).ToArray();
            return new Model.Function
            {
                Id = function.Id,
                Name = function.Name,
                Type = ComponentHelpers.GetTypeNameToPersist(function, this.pluginManager),
                ExecutionPaths = executionPaths.Any() ? executionPaths : null,
                Path = paths[function.Id]
            };
        }   

        /// <summary>
        /// Converts a settings collection from the domain layer to the persistence model.
        /// </summary>
        /// <param name="settings">The settings collection to convert. The settings collection must not be null.</param>
        /// <returns>An array with the converted settings. The array may be empty but will not be null.</returns>
        private Model.Setting[] ConvertSettingsToModel(Settings settings)
        {
            return settings.Select(x => new Model.Setting
            {
                Id = x.Id,
                Name = x.Name,
                Secret = x.Secret,
                TypeReference = x.TypeReference,
                Value = x.Secret ? null : x.Value // Only store non-secret settings in the file; secret setting values are saved through the secret saver
            }).ToArray();
        }   
        
        /// <summary>
        /// Saves the secret settings using the secret persistence manager.
        /// </summary>
        /// <param name="settings">The collection of settings to save. The collection must not be null.</param>
        private void SaveSecretSettings(Settings settings)
        {
            foreach (var setting in settings.Where(s => s.Secret))
            {
                // One Save call is made per secret setting, in collection order. Non-secret
                // settings never reach the secret saver.
                this.secretPersistence.Save(setting.Id, setting.Value);
            }
        }

        /// <summary>
        /// Converts an execution path from the domain layer to the persistence model.
        /// </summary>
        /// <param name="executionPath">The execution path.</param>
        /// <param name="paths">A mapping of domain identifiers to folder paths.</param>
        /// <returns>The execution path persistence model.</returns>
        private Model.ExecutionPath ConvertExecutionPathToModel(ExecutionPath executionPath, Dictionary<string, string> paths)
        {
            return new Model.ExecutionPath
            {
                Id = executionPath.Id,
                Name = executionPath.Name,
                PluginId = executionPath.PluginId,
                Functions = executionPath.Functions.Select(x => ConvertFunctionToModel(x, paths)).ToArray(),
            };
        }

        /// <summary>
        /// Enumerates all the types which are referenced, which extends the given types, from type defnintions.
        /// </summary>
        /// <param name="typesToQuery">A collection of types, which are for type definitions only, from which to check the properties of.</param>
        /// <returns>An enumerable of the referenced types.</returns>
        private IEnumerable<ITypeReference> GetAllReferencedTypes(IEnumerable<ITypeReference> typesToQuery)
        {
            // Recursively check all referenced types, including all types used as properties of type definitions.
            var referencedTypes = new HashSet<ITypeReference>();
            GetAllReferencedTypes(typesToQuery, referencedTypes);
            return referencedTypes;
        }

        /// <summary>
        /// Recursively enumerates all the types which are referenced from type defnintions.
        /// </summary>
        /// <param name="typesToQuery">A collection of types, which are for type definitions only, from which to check the properties of, of which omits any types already known to be checked.</param>
        /// <param name="referencedTypes">An aggregated collection of type references which have been checked.</param>
        private void GetAllReferencedTypes(IEnumerable<ITypeReference> typesToQuery, HashSet<ITypeReference> referencedTypes)
        {
            // Recursively check all referenced types, including all types used as properties of type definitions.
            foreach (var typeToQuery in typesToQuery)
            {
                // Finish early if we have already queried this type to avoid recursion stack overflow.
                if (referencedTypes.Any(rt => rt.Id == typeToQuery.Id))
                    continue;

                referencedTypes.Add(typeToQuery);

                // For each property, dig deeper and find all nested referenced types (within the property, maybe embedded in an array or typed dictionary).
                var typesFromProperties = typeToQuery.GetProperties().Select(p => GetTypeReference(p.TypeReference)).Distinct();
                // Recursion depth follows the nesting of property types. Cycles stop at the Id
                // check above.
                GetAllReferencedTypes(typesFromProperties, referencedTypes);
            }
        }

        /// <summary>
        /// Of the given type reference, gets its innermost or base-most type reference: the type reference which last responds with a null content type.
        /// </summary>
        /// <param name="typeReference">The <see cref="ITypeReference"/> to take the base-most type reference from.</param>
        /// <returns>The base type reference of the given type reference.</returns>
        private static ITypeReference GetTypeReference(ITypeReference typeReference)
        {
            // Go down as far as we can with enumerable types until we get the actual reference in the context of the plugin usage.
            while (typeReference.IsEnumerable)
            {
                var contentType = typeReference.GetEnumerableContentType();
                // A null content type ends the unwrapping and keeps the current enumerable
                // reference. For example, a list of lists of T returns T, but an enumerable with
                // no content type returns itself.
                if (contentType == null)
                    break;

                typeReference = contentType;
            }

            return typeReference;
        }
    }
}
