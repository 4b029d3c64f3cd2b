/*
 * Saves a domain solution into an IBeltaroFile and rebuilds it from one, turning domain items into
 * flat model rows linked by ParentId and then back into a tree. Saving walks the tree recursively
 * from the solution down through projects, folders, services, events, processes, functions and
 * execution paths, and stores each child list's index as a Sequence. Loading asks the file for
 * children by parent id, restores the order by sorting on Sequence, and deserializes component
 * data as JSON with type names embedded. During LoadSolution a shared loading context resolves
 * plugin types and collects data errors rather than throwing, and afterwards each failed component
 * is reset to default data.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Plugin.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using P = Lanmeno.Beltaro.Persistence.Model.Beltaro5;
using ExecutionPath = Lanmeno.Beltaro.Domain.ExecutionPath;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Instances hold the file they read and write plus, only while LoadSolution runs, a loading
    /// context that the Load methods consult.
    /// </summary>
    public class Store
    {
        /// <summary>
        /// Per-load state that LoadSolution creates and its finally block discards, so errors from
        /// one load never carry into the next.
        /// </summary>
        private class SolutionLoadingContext
        {
            /// <summary>
            /// The resolver manager is built from the same file and handler the store holds, so the
            /// handler in TryResolveType when LoadSolution starts is the one used for the whole
            /// load.
            /// </summary>
            public SolutionLoadingContext(IBeltaroFile beltaroFile, TryResolveTypeHandler tryResolveType)
            {
                TypeResolverManager = new TypeResolverManager(beltaroFile, tryResolveType);
                DataErrors = new HashSet<(string Id, Exception Error)>();
            }

            public TypeResolverManager TypeResolverManager { get; }

            /// <summary>
            /// Component id paired with the exception that stopped its data from deserializing;
            /// adding the same id with the same exception instance again has no effect.
            /// </summary>
            public HashSet<(string Id, Exception Error)> DataErrors { get; }

            /// <summary>
            /// Converts raw ids into readable paths by means of a left outer join: GroupJoin
            /// matches each error to components with the same Id, and DefaultIfEmpty keeps errors
            /// that match none. For example, ("f1", ex) with a component f1 whose QualifiedPath is
            /// "P/Proc/F" gives ("P/Proc/F", ex), while an id that no component has stays as its
            /// raw id.
            /// </summary>
            public IEnumerable<(string QualifiedPath, Exception Error)> MapDataErrors(Solution solution)
            {
                // Skips walking the solution's descendants when nothing failed.
                if (!DataErrors.Any())
                    return new HashSet<(string QualifiedPath, Exception Error)>();

                return DataErrors
                    .GroupJoin(
                        solution.GetDescendantsOfType<Component>(),
                        dataError => dataError.Id,
                        component => component.Id,
                        (dataError, components) => new { dataError, components })
                    .SelectMany(c => c.components.DefaultIfEmpty(), (c, errorComponent) => (errorComponent != null ? errorComponent.QualifiedPath : c.dataError.Id, c.dataError.Error));
            }
        }

        private const string oldInputName = "Input";
        private const string oldOutputName = "Output";
        private readonly IBeltaroFile beltaroFile;
        private SolutionLoadingContext solutionLoadingContext;
        /// <summary>
        /// Passed into the loading context at the start of each LoadSolution; setting it afterwards
        /// takes effect at the next load.
        /// </summary>
        public TryResolveTypeHandler TryResolveType { get; set; }
        public delegate bool TryResolveTypeHandler(string packageId, string typeName, out string resolvedTypeName);

        public Store(IBeltaroFile beltaroFile)
        {
            this.beltaroFile = beltaroFile;
        }

        /// <summary>
        /// The default settings are built once and shared by every Serialize call and by every
        /// Deserialize call that passes no settings of its own.
        /// </summary>
        static Store()
        {
            defaultJsonSerializerSettings = GetDefaultSettings();
        }

        /// <summary>
        /// Packages are written before the component-to-package map and the items, and metadata
        /// comes last.
        /// </summary>
        public void SaveCompleteSolution(Solution solution, ComponentManager componentManager, IApplicationContext context)
        {
            SavePackages(componentManager.ExternalPluginsInUse);
            SaveComponentTypePackages(GetComponentTypePackages(solution, componentManager));
            SaveItem(solution);
            SaveMetadata(context);
        }

        /// <summary>
        /// Dispatches on the runtime type and the first check that matches wins. A function saved
        /// directly this way is stored with sequence 0. Any other item type throws.
        /// </summary>
        public void SaveItem(DomainItem item)
        {
            if (item is Solution)
                SaveSolution(item as Solution);
            else if (item is Function)
                SaveFunction(item as Function, 0);
            else if (item is Project)
                SaveProject(item as Project);
            else if (item is Folder)
                SaveFolder(item as Folder);
            else if (item is Service)
                SaveService(item as Service);
            else if (item is Process)
                SaveProcess(item as Process);
            else if (item is CustomType)
                SaveCustomType(item as CustomType);
            else
                throw new Exception("Unknown type " + item.GetType().FullName);
        }

        /// <summary>
        /// Each package identity is stored as its id and the string form of its version.
        /// </summary>
        public void SavePackages(IEnumerable<PackageIdentity> plugins)
        {
            var packages = plugins.Select(p => new Model.Package { Id = p.Id, Version = p.Version.ToString() }).ToArray();

            beltaroFile.AddPackages(packages);
        }

        /// <summary>
        /// Replaces rather than appends: the stored list is cleared before the given plugins are
        /// written.
        /// </summary>
        public void UpdatePackages(IEnumerable<PackageIdentity> plugins)
        {
            beltaroFile.ClearPackages();
            SavePackages(plugins);
        }

        public void SaveMetadata(IApplicationContext context)
        {
            beltaroFile.AddMetadata(context);
        }

        /// <summary>
        /// Returns null when the file has no item with this id. Outside LoadSolution the loading
        /// context is null, so no type resolver is used and data errors throw instead of being
        /// collected.
        /// </summary>
        public DomainItem Load(string id)
        {
            dynamic result = beltaroFile.GetItem(id);
            if (result == null)
                return null;

            // The dynamic result makes each call pick the Load overload that matches its runtime
            // model type.
            if (result is Model.Project)
                return LoadProject(result);
            else if (result is P.Folder)
                return LoadFolder(result);
            else if (result is P.Process)
                return LoadProcess(result);
            else if (result is P.CustomType)
                return LoadCustomType(result);
            else if (result is P.Service)
                return LoadService(result);
            else if (result is P.Function)
                return LoadFunction(result);
            else
                throw new Exception("Unknown type " + result.GetType().Name);
        }

        /// <summary>
        /// Loads the whole solution. A solution file no longer holds execution results, so
        /// <paramref name="loadExecutionResults"/>, which the loader passes, loads nothing more.
        /// </summary>
        public (Solution Solution, IEnumerable<(string QualifiedPath, Exception Error)> DataErrors) LoadSolution(bool resolveSecrets = true, bool loadExecutionResults = false)
        {
            // The finally block clears the loading context even when loading throws, so a later
            // single-item Load does not pick up a stale resolver or error set.
            try
            {
                var solution = new Solution();
                solutionLoadingContext = new SolutionLoadingContext(beltaroFile, TryResolveType);
                using (solution.GetLoadingContext())
                {
                    foreach (var setting in LoadSettings(resolveSecrets))
                        solution.Settings.Add(setting);
                    foreach (var project in beltaroFile.Projects)
                        solution.Projects.Add(LoadProject(project));
                }

                // Runs after the loading context from GetLoadingContext is disposed, once every
                // component exists, so that components whose data failed can be reset.
                UpdateComponentData(solution);

                return (solution, solutionLoadingContext.MapDataErrors(solution));
            }
            finally
            {
                solutionLoadingContext = null;
            }
        }

        /// <summary>
        /// The sequence is lazy: each setting's type reference is deserialized only when the caller
        /// enumerates it.
        /// </summary>
        public IEnumerable<Setting> LoadSettings(bool resolveSecrets)
        {
            foreach (var modelSetting in beltaroFile.Settings)
            {
                var typeReference = Deserialize<ITypeReference>(modelSetting.TypeReference);
                // When resolveSecrets is true the stored value is returned as is; otherwise
                // ResolveSettingValue replaces the value of a secret setting.
                var value = resolveSecrets ? modelSetting.Value : ResolveSettingValue(modelSetting, typeReference);

                yield return new Setting(modelSetting.Name, typeReference, value, modelSetting.Secret, modelSetting.Id);
            }
        }

        private void SaveComponentTypePackages(IEnumerable<(string ComponentTypeName, string PackageId)> componentTypePackages)
        {
            // A null or empty list writes nothing to the file. Otherwise the sequence is
            // enumerated a second time below, so a lazy source such as GetComponentTypePackages
            // runs its joins again.
            if (componentTypePackages == null || !componentTypePackages.Any())
            {
                return;
            }

            beltaroFile.AddComponentTypePackage(
                componentTypePackages.Select(ctp =>
                    new Model.ComponentTypePackage
                    {
                        ComponentType = ctp.ComponentTypeName,
                        PackageId = ctp.PackageId,
                    }).ToArray());
        }

        private void SaveSolution(Solution solution)
        {
            // Settings are written before the projects, so a solution's settings rows come ahead
            // of its items in the file.
            foreach (var setting in solution.Settings)
                beltaroFile.AddSettings(new P.Setting
                {
                    Id = setting.Id,
                    Name = setting.Name,
                    TypeReference = Serialize(setting.TypeReference),
                    Value = setting.DefaultValue, // Not setting setting.Value directly is intentional
                    Secret = setting.Secret,
                });

            foreach (var project in solution.Projects)
                SaveProject(project);
        }

        /// <summary>
        /// The project row goes in first and then each item, with SaveItem choosing the writer for
        /// each one.
        /// </summary>
        private void SaveProject(Project project)
        {
            beltaroFile.AddProject(new Model.Project
            {
                Id = project.Id,
                Name = project.Name
            });

            foreach (var item in project.Items)
                SaveItem(item);
        }

        private void SaveFolder(Folder folder)
        {
            beltaroFile.AddFolder(new P.Folder
            {
                Id = folder.Id,
                Name = folder.Name,
                ParentId = folder.Parent == null ? null : folder.Parent.Id
            });

            foreach (var item in folder.Items)
                SaveItem(item);
        }

        /// <summary>
        /// The name override lets the Input and Output types of an event or process be stored under
        /// a fixed name while the in-memory name stays as it is.
        /// </summary>
        private void SaveCustomType(CustomType customType, string nameToSave = null)
        {
            beltaroFile.AddCustomType(new P.CustomType
            {
                Id = customType.Id,
                Name = nameToSave ?? customType.Name,
                ParentId = customType.Parent == null ? null : customType.Parent.Id
            });

            foreach (var property in customType.Properties)
                SaveCustomTypeProperty(property, customType.Id);
        }

        private void SaveCustomTypeProperty(CustomTypeProperty customTypeProperty, string customTypeId)
        {
            beltaroFile.AddCustomTypeProperty(new P.CustomTypeProperty
            {
                Id = customTypeProperty.Id,
                Name = customTypeProperty.Name,
                CustomTypeId = customTypeId,
                TypeReference = Serialize(customTypeProperty.TypeReference),
                DefaultValue = customTypeProperty.DefaultValue,
            });
        }

        /// <summary>
        /// Data is stored as JSON with $type names, and the component type's assembly-qualified
        /// name is kept so that loading can find a resolver for it.
        /// </summary>
        private void SaveService(Service service)
        {
            beltaroFile.AddService(new P.Service
            {
                Id = service.Id,
                Name = service.Name,
                ParentId = service.Parent == null ? null : service.Parent.Id,
                ServiceData = Serialize(service.Data),
                ServiceType = service.GetComponentType().AssemblyQualifiedName,
            });

            // Each event writes its own Input and Output custom types and its functions, nested
            // under the event id.
            foreach (var serviceEvent in service.Events)
                SaveServiceEvent(serviceEvent);
        }

        private void SaveServiceEvent(ServiceEvent serviceEvent)
        {
            beltaroFile.AddServiceEvent(new P.ServiceEvent
            {
                Id = serviceEvent.Id,
                Name = serviceEvent.Name,
                ParentId = serviceEvent.Parent == null ? null : serviceEvent.Parent.Id,
                Key = serviceEvent.Key
            });

            SaveCustomType(serviceEvent.Input, oldInputName); // The service plugin already sets its name to "Input") so use an old name for storage
            SaveCustomType(serviceEvent.Output, oldOutputName); // The service plugin already sets its name to "Output" so use an old name for storage

            // The loop index becomes the Sequence, so functions come back in this order when
            // loading sorts by Sequence.
            for (int i = 0; i < serviceEvent.Functions.Count; i++)
                SaveFunction(serviceEvent.Functions[i], i);

        }

        private void SaveProcess(Process process)
        {
            beltaroFile.AddProcess(new P.Process
            {
                Id = process.Id,
                Name = process.Name,
                ParentId = process.Parent == null ? null : process.Parent.Id,
                SingleInstance = process.SingleInstance,
            });

            SaveCustomType(process.Input, oldInputName); // The process plugin already sets its name to "Input") so use an old name for storage
            SaveCustomType(process.Output, oldOutputName); // The process plugin already sets its name to "Output" so use an old name for storage

            for (int i = 0; i < process.Functions.Count; i++)
                SaveFunction(process.Functions[i], i);

        }

        /// <summary>
        /// Recursive with SaveExecutionPath: a function writes its execution paths, and each path
        /// writes its own functions, so a nested chain of any depth is stored as parent-linked
        /// rows.
        /// </summary>
        private void SaveFunction(Function function, int sequence)
        {
            beltaroFile.AddFunction(new P.Function
            {
                Id = function.Id,
                Name = function.Name,
                ParentId = function.Parent == null ? null : function.Parent.Id,
                FunctionData = Serialize(function.Data),
                Sequence = sequence,
                FunctionType = function.GetComponentType().AssemblyQualifiedName,
            });

            // The path index is stored as Sequence, and Key is stored under the model's
            // DefinitionId.
            for (int i = 0; i < function.ExecutionPaths.Count; i++)
                SaveExecutionPath(function.ExecutionPaths[i], i);
        }

        private void SaveExecutionPath(ExecutionPath executionPath, int sequence)
        {
            beltaroFile.AddExecutionPath(new P.ExecutionPath
            {
                Id = executionPath.Id,
                Name = executionPath.Name,
                ParentId = executionPath.Parent == null ? null : executionPath.Parent.Id,
                DefinitionId = executionPath.Key,
                Sequence = sequence
            });

            for (int i = 0; i < executionPath.Functions.Count; i++)
                SaveFunction(executionPath.Functions[i], i);
        }

        /// <summary>
        /// Items are added by kind, as folders, processes, custom types and then services, so after
        /// a load the item order follows this grouping rather than the order in which they were
        /// saved.
        /// </summary>
        private Project LoadProject(Model.Project project)
        {
            var result = new Project(project.Name, project.Id);

            foreach (var folder in beltaroFile.GetFolders(result.Id))
                result.Items.Add(LoadFolder(folder));

            foreach (var process in beltaroFile.GetProcesses(result.Id))
                result.Items.Add(LoadProcess(process));

            foreach (var customType in beltaroFile.GetCustomTypes(result.Id))
                result.Items.Add(LoadCustomType(customType));

            foreach (var service in beltaroFile.GetServices(result.Id))
                result.Items.Add(LoadService(service));

            return result;
        }

        private Folder LoadFolder(P.Folder folder)
        {
            var result = new Folder(folder.Name, folder.Id);

            foreach (var subfolder in beltaroFile.GetFolders(result.Id))
                result.Items.Add(LoadFolder(subfolder));

            foreach (var process in beltaroFile.GetProcesses(result.Id))
                result.Items.Add(LoadProcess(process));

            foreach (var customType in beltaroFile.GetCustomTypes(result.Id))
                result.Items.Add(LoadCustomType(customType));

            foreach (var service in beltaroFile.GetServices(result.Id))
                result.Items.Add(LoadService(service));

            return result;
        }

        /// <summary>
        /// The resolver is looked up by the stored service type name and is null outside
        /// LoadSolution; the same serializer settings are passed on to the events for their
        /// property type references.
        /// </summary>
        private Service LoadService(P.Service service)
        {
            var resolver = solutionLoadingContext?.TypeResolverManager?.GetResolver(service.ServiceType);
            var serializerSettings = GetResolveSerializerSettings(resolver);

            var result = new Service(service.Name, service.ServiceType, id: service.Id, serviceProviderResolver: resolver);

            foreach (var serviceEvent in beltaroFile.GetServiceEvents(result.Id))
                result.Events.Add(LoadServiceEvent(serviceEvent, serializerSettings));

            // Events are attached before the data is set, so a data failure still leaves the
            // service with its events.
            try
            {
                var serviceData = Deserialize<ImmutableServiceData>(service.ServiceData, serializerSettings);
                result.SetData(serviceData);
            }
            catch (Exception error)
            {
                // Inside LoadSolution the failure is recorded by id and UpdateComponentData later
                // gives the service default data; outside it, the error is wrapped with the
                // service name and type and rethrown.
                if (solutionLoadingContext != null)
                    solutionLoadingContext.DataErrors.Add((service.Id, error));
                else
                    throw new Exception($"Error while loading service {service.Name} of type {result.GetComponentType().AssemblyQualifiedName}: " + error.Message, error);
            }

            return result;
        }

        /// <summary>
        /// Properties are read for the ids of the Input and Output types that the new event holds,
        /// using the resolving settings of the parent service.
        /// </summary>
        private ServiceEvent LoadServiceEvent(P.ServiceEvent serviceEvent, JsonSerializerSettings settings)
        {
            var result = new ServiceEvent(serviceEvent.Name, serviceEvent.Key, serviceEvent.Id);
            AddCustomTypeProperties(result.Input, settings);
            AddCustomTypeProperties(result.Output, settings);

            // Sorting by Sequence restores the order in which SaveServiceEvent wrote the
            // functions.
            foreach (var function in beltaroFile.GetFunctions(result.Id).OrderBy(x => x.Sequence))
                result.Functions.Add(LoadFunction(function));

            return result;

        }

        private CustomType LoadCustomType(P.CustomType customType)
        {
            var result = new CustomType(customType.Name, customType.Id);
            AddCustomTypeProperties(result);

            return result;
        }

        /// <summary>
        /// With null settings, Deserialize falls back to the shared defaults, which carry no plugin
        /// resolver.
        /// </summary>
        private void AddCustomTypeProperties(CustomType customType, JsonSerializerSettings settings = null)
        {
            foreach (var property in beltaroFile.GetCustomTypeProperties(customType.Id))
                customType.Properties.Add(new CustomTypeProperty(property.Name, Deserialize<ITypeReference>(property.TypeReference, settings), property.DefaultValue, property.Id));
        }

        /// <summary>
        /// Unlike service events, a process reads its Input and Output properties with the default
        /// settings.
        /// </summary>
        private Process LoadProcess(P.Process process)
        {
            var result = new Process(process.Name, process.Id) { SingleInstance = process.SingleInstance };
            AddCustomTypeProperties(result.Input);
            AddCustomTypeProperties(result.Output);

            foreach (var function in beltaroFile.GetFunctions(result.Id).OrderBy(x => x.Sequence))
                result.Functions.Add(LoadFunction(function));

            return result;
        }

        /// <summary>
        /// Mirrors LoadService: execution paths and their nested functions are loaded first, then
        /// the data is deserialized with a resolver chosen by the function type, and failures are
        /// collected or thrown in the same way.
        /// </summary>
        private Function LoadFunction(P.Function function)
        {
            var resolver = solutionLoadingContext?.TypeResolverManager?.GetResolver(function.FunctionType);

            var result = new Function(function.Name, function.FunctionType, id: function.Id, functionProviderResolver: resolver);

            foreach (var executionPath in beltaroFile.GetExecutionPaths(result.Id).OrderBy(x => x.Sequence))
                result.ExecutionPaths.Add(LoadExecutionPath(executionPath));

            try
            {
                var functionData = Deserialize<ImmutableFunctionData>(function.FunctionData, GetResolveSerializerSettings(resolver));
                result.SetData(functionData);
            }
            catch (Exception error)
            {
                if (solutionLoadingContext != null)
                    solutionLoadingContext.DataErrors.Add((function.Id, error));
                else
                    throw new Exception($"Error while loading function {function.Name} of type {result.GetComponentType().AssemblyQualifiedName}: " + error.Message, error);
            }

            return result;
        }

        private ExecutionPath LoadExecutionPath(P.ExecutionPath executionPath)
        {
            var result = new ExecutionPath(executionPath.Name, executionPath.Id) { Key = executionPath.DefinitionId };

            foreach (var function in beltaroFile.GetFunctions(result.Id).OrderBy(x => x.Sequence))
                result.Functions.Add(LoadFunction(function));

            return result;
        }

        /// <summary>
        /// Returns which package supplies each component type the solution uses. The first pass
        /// collects the distinct assembly-qualified type names of every component, the solution
        /// itself included; the callback returns false for every item.
        /// </summary>
        private static IEnumerable<(string ComponentTypeName, string PackageId)> GetComponentTypePackages(Solution solution, ComponentManager componentManager)
        {
            var uniqueComponentTypeNamesInSolution = new HashSet<string>();
            solution.VisitChildren(item =>
            {
                if (item is Component component)
                {
                    var name = component.GetComponentType().AssemblyQualifiedName;
                    if (!uniqueComponentTypeNamesInSolution.Contains(name))
                    {
                        uniqueComponentTypeNamesInSolution.Add(component.GetComponentType().AssemblyQualifiedName);
                    }
                }

                return false;

            }, includeSelf: true);

            // Keeps plugins whose identity is in ExternalPluginsInUse, flattens each one's
            // functions, services and types into (type name, package id) pairs, and keeps only
            // pairs whose type name the solution uses. For example, if package PkgA offers types
            // T1 and T2 and only T1 occurs in the solution, the result is (T1, PkgA).
            return componentManager.Plugins
                .Join(
                    componentManager.ExternalPluginsInUse,
                    plugin => plugin.Identity,
                    externalPlugin => externalPlugin,
                    (plugin, externalPlugin) => plugin)
                .SelectMany(
                    externalPlugin => externalPlugin.Functions.OfType<ItemDescriptor>().Concat(externalPlugin.Services).Concat(externalPlugin.Types),
                    (externalPlugin, componentType) => (componentType.Type.AssemblyQualifiedName, externalPlugin.Identity.Id))
                .Join(
                    uniqueComponentTypeNamesInSolution,
                    pluginComponentTypeName => pluginComponentTypeName.AssemblyQualifiedName,
                    uniqueComponentTypeNameInSolution => uniqueComponentTypeNameInSolution,
                    (pluginComponentTypeName, uniqueComponentTypeNameInSolution) => pluginComponentTypeName);
        }


        /// <summary>
        /// Ends a load by giving every component its data: those with a recorded error get default
        /// data, the rest run UpdateExistingData.
        /// </summary>
        private void UpdateComponentData(Solution solution)
        {
            var componentsStack = new Stack<Component>();

            solution.VisitChildren(item =>
            {
                if (item is Component component)
                    componentsStack.Push(component);

                return false;
            },
            true);

            // Enumerating a Stack yields the last pushed item first, so components are handled in
            // the reverse of their visit order.
            foreach (var component in componentsStack)
            {
                // Each component scans the whole error set; outside LoadSolution the context is
                // null and every component takes the UpdateExistingData branch.
                if (solutionLoadingContext != null && solutionLoadingContext.DataErrors.Any(e => e.Id == component.Id))
                {
                    SetComponentDataToDefault(component);
                }
                else
                {
                    component.UpdateExistingData();
                }
            }
        }

        /// <summary>
        /// Default data comes from a newly created designer for the component; components that are
        /// neither functions nor services are left unchanged.
        /// </summary>
        private void SetComponentDataToDefault(Component component)
        {
            switch (component)
            {
                case Function function:
                    function.SetData(function.CreateDesigner(new DesignerContext(function)).GetFunctionData());
                    break;

                case Service service:
                    service.SetData(service.CreateDesigner(new DesignerContext(service)).GetServiceData());
                    break;
            }
        }

        #region serialization

        /// <summary>
        /// Serializes with the shared defaults, so $type names and $id/$ref markers are written in
        /// the same form that Deserialize expects.
        /// </summary>
        private string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, defaultJsonSerializerSettings);
        }

        private static readonly JsonSerializerSettings defaultJsonSerializerSettings;

        private T Deserialize<T>(string value, JsonSerializerSettings settings = null)
        {
            return JsonConvert.DeserializeObject<T>(value, settings ?? defaultJsonSerializerSettings);
        }

        /// <summary>
        /// Adds a fallback to the base binder: plugin types that can no longer be bound by their
        /// stored name are looked up through the component's resolver.
        /// </summary>
        private class ResolveClassBinder : DomainSerializationBinder
        {
            private readonly TypeResolver resolver;

            public ResolveClassBinder(TypeResolver resolver)
            {
                this.resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            }

            /// <summary>
            /// Any failure of the base binder is caught. The stored type name and assembly are
            /// joined in assembly-qualified form, for example "Ns.Data" and "PluginAsm" give
            /// "Ns.Data, PluginAsm", and if the resolver maps that name, Type.GetType loads the
            /// result and throws when it cannot be found. A name the resolver does not know leads
            /// to a generic exception.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                try
                {
                    return base.BindToType(assemblyName, typeName);
                }
                catch
                {
                    var assemblyQualifiedTypeName = typeName + ", " + assemblyName;
                    if (resolver.TryGetResolvedTypeName(assemblyQualifiedTypeName, out var componentResolvedTypeName))
                    {
                        return Type.GetType(componentResolvedTypeName, true);
                    }

                    throw new Exception($"Unable to resolve type [{assemblyQualifiedTypeName}].");
                }
            }
        }

        /// <summary>
        /// Builds new settings on each call so that the binder and context for one resolver never
        /// change the shared defaults; with a null resolver the result matches the defaults.
        /// </summary>
        private JsonSerializerSettings GetResolveSerializerSettings(TypeResolver resolver)
        {
            var settings = GetDefaultSettings();

            if (resolver != null)
            {
                // The resolver travels as the StreamingContext's context object, where converters
                // and serialization callbacks can read it.
                settings.Context = new StreamingContext(default(StreamingContextStates), resolver);
                settings.SerializationBinder = new ResolveClassBinder(resolver);
            }

            return settings;
        }

        /// <summary>
        /// A secret setting is replaced by the string form of its underlying type's default value,
        /// or by an empty string when there is no type or no default; a setting that is not secret
        /// keeps its stored value.
        /// </summary>
        private static string ResolveSettingValue(P.Setting setting, ITypeReference typeReference)
        {
            return setting.Secret ? (typeReference.GetUnderlyingType()?.GetDefaultValue()?.ToString() ?? string.Empty) : setting.Value;
        }

        // BinaryFormatter cannot serialize properties that have no setter. Use JSON as a workaround.
        private static JsonSerializerSettings GetDefaultSettings()
        {
            // DateParseHandling.None keeps date-like strings as strings, object references are
            // preserved with $id/$ref so that shared objects and loops round-trip, and every
            // object carries its full assembly-qualified $type for the binder to resolve.
            return new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                TypeNameHandling = TypeNameHandling.Objects,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                SerializationBinder = new DomainSerializationBinder(),
                Converters = new List<JsonConverter>() { CompiledTypeReferenceJsonConverter.Instance, ImmutablePropertyDataJsonConverter.Instance }
            };
        }

        #endregion
    }
}
