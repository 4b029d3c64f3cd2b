/*
 * Loads a saved solution from disk into the domain model. LoadAsync first compares the stored
 * solution version with the updater's current one: an older file is upgraded into a temporary
 * update folder and read from there, and a newer one throws. It then reads settings and fills in
 * secret values, deserializes the solution file and walks each listed item by its path postfix,
 * loading nested items recursively and collecting type definitions into a shared set. After every
 * item is loaded, type references are populated from those definitions and component expression
 * data is rebuilt against scoped data. Components whose data failed to load are recorded in a
 * per-load context, reset to default data and reported back as DataError records instead of
 * aborting the load.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Persistence.Converters;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;
using Type = System.Type;
using System.Collections.Concurrent;

namespace Lanmeno.Beltaro.Persistence;

/// <summary>
/// The resolver, serializer, converter and type-definition set are created once in the constructor
/// and shared by all loading methods; the loading context exists only while LoadAsync runs.
/// </summary>
public sealed class SolutionReader
{
    /// <summary>
    /// Carries the failing component's qualified path, or its raw id when no component with that id
    /// is found, plus the exception after unwrapping.
    /// </summary>
    public record DataError(string ComponentQualifiedPath, Exception Exception);

    private readonly string solutionFilePath;
    private readonly ISecretLoader secretPersistence;
    private readonly PluginManager pluginManager;
    private readonly Serializer serializer;
    /// <summary>
    /// Filled from ".types" files and from custom types as items load;
    /// PopulateTypeReferenceProperties searches it by Id and runtime type.
    /// </summary>
    private readonly HashSet<ITypeDefinition> loadedTypeDefinitions;
    /// <summary>
    /// The same instance is passed to the serializer, so every type reference the serializer reads
    /// shows up in LoadedTypeReferences for the later population pass.
    /// </summary>
    private readonly JsonITypeReferenceConverterRead typeReferenceConverter;
    
    /// <summary>
    /// Non-null only inside LoadAsync; while it is set, HandleComponentLoadingException records
    /// errors instead of throwing.
    /// </summary>
    private SolutionLoadingContext? solutionLoadingContext;
    private TypeResolver typeResolver;

    public SolutionReader(string solutionFilePath, ISecretLoader secretPersistence, PluginManager pluginManager)
    {
        this.solutionFilePath = solutionFilePath;
        this.secretPersistence = secretPersistence ?? throw new ArgumentNullException(nameof(secretPersistence));
        this.pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
        // Type names resolve through the plugin manager; the same resolver is also handed to the
        // solution updater.
        typeResolver = new TypeResolver(this.pluginManager.TryGetResolvedTypeName);
        typeReferenceConverter = new JsonITypeReferenceConverterRead();
        serializer = new Serializer(typeReferenceConverter);
        loadedTypeDefinitions = new HashSet<ITypeDefinition>();
    }

    /// <summary>
    /// Returns the loaded solution together with the component data errors gathered during the
    /// load; the update folder is removed afterwards.
    /// </summary>
    public async Task<(Solution, IEnumerable<DataError>)> LoadAsync(IProgress<string> progress, CancellationToken cancellationToken)
    {
        // If required, update the solution and set the solution file path to the updated solution file.
        var (solutionWasUpdated, solutionUpdateFolder) = await UpdateSolutionAsync(progress, cancellationToken);
        // For a solution file named N in its own folder, an updated load reads UpdateFolderPath/N
        // instead; otherwise the original path is used.
        var loadSolutionFilePath = solutionWasUpdated ? Path.Combine(solutionUpdateFolder!.UpdateFolderPath, Path.GetFileName(solutionFilePath)) : solutionFilePath;

        try
        {
            // Initialize the loading context for the new solution.
            solutionLoadingContext = new SolutionLoadingContext();

            serializer.SetTypeResolver(typeResolver);
 
            // The name always comes from the original file path, so it is the same whether or not
            // an update ran.
            var solution = new Solution { Name = Path.GetFileNameWithoutExtension(solutionFilePath) };

            // Preload items and types from loading context so that we have all of it before we start deserializing data.
            using (solution.GetLoadingContext())
            {
                foreach (var setting in await LoadSettingsAsyc(loadSolutionFilePath, progress, cancellationToken))
                    solution.Settings.Add(new Domain.Setting(setting.Name, setting.TypeReference, setting.Value, setting.Secret, setting.Id));

                // Runs after all settings are added; each secret setting's value is replaced with
                // what the secret loader returns for its Id.
                SetSecretSettingValues(solution.Settings);

                // Item entries in this model are paths relative to the solution's directory,
                // resolved on the next lines.
                var solutionModel = serializer.DeserializeFile<Model.Solution>(loadSolutionFilePath);
                var solutionPath = Path.GetDirectoryName(loadSolutionFilePath);

                foreach (var item in solutionModel.Items)
                    solution.Items.Add(await LoadItemAsync(Path.Combine(solutionPath, item), progress, cancellationToken));

                // Reconstitute the type references to their original order and populate their extended data.
                PopulateTypeReferenceProperties(solution);

                // Reconstitute the expressions after all items have been loaded.
                ReconstituteExpressions(solution);
            }

            // Runs after expressions are rebuilt and outside the loading-context scope, so
            // components with recorded errors get default data and the rest refresh their existing
            // data.
            UpdateComponentData(solution);

            // Errors are mapped to qualified paths only now, when every component is in the
            // solution tree.
            return (solution, solutionLoadingContext.MapComponentErrors(solution));
        }
        finally
        {
            // Clearing the context makes later error handling throw again; this cleanup covers
            // only what follows the update step, since UpdateSolutionAsync runs before the try.
            solutionLoadingContext = null;
            solutionUpdateFolder?.Delete();
        }
    }

    private async Task<(bool solutionWasUpdated, SolutionUpdateFolder? solutionUpdateFolder)> UpdateSolutionAsync(IProgress<string> progress, CancellationToken cancellationToken)
    {
        // Reads the original solution file just to get its version.
        var version = serializer.DeserializeFile<Model.Solution>(solutionFilePath).SolutionVersion;

        // Equal versions need no update; a version newer than the updater supports throws; only
        // older versions continue.
        if (version == SolutionUpdater.Instance.CurrentSolutionVersion) return (false, null);
        else if (version > SolutionUpdater.Instance.CurrentSolutionVersion) throw new Exception("Unsupported solution version. Please update Beltaro.");

        // The update folder is placed relative to the directory of the original solution file.
        var solutionUpdateFolder = new SolutionUpdateFolder(Path.GetDirectoryName(solutionFilePath)!);

        // Prepared before the updater writes into UpdateFolderPath.
        solutionUpdateFolder.Prepare();

        // The updater upgrades from the stored version and writes the result into the update
        // folder, which LoadAsync then reads from.
        await SolutionUpdater.Instance.UpdateSolutionAsync(version, solutionUpdateFolder.UpdateFolderPath,
            typeResolver, progress, cancellationToken);

        return (true, solutionUpdateFolder);
    }

    /// <summary>
    /// The settings file name is derived from the solution's directory; a missing file yields an
    /// empty array and reports no progress.
    /// </summary>
    private async Task<Model.Setting[]> LoadSettingsAsyc(string solutionFilePath, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var settingsFileName = Names.GetSettingsFileName(Path.GetDirectoryName(solutionFilePath)!);
        if (!File.Exists(settingsFileName)) return [];

        progress?.Report("Loading settings");
        return await serializer.DeserializeFileAsync<Model.Setting[]>(settingsFileName, cancellationToken);
    }

    private void PopulateTypeReferenceProperties(Solution solution)
    {
        // For each recorded type reference, finds T from an implemented
        // IExtendedCustomPersistenceReader<T>; references that do not implement it are filtered
        // out.
        var valueTypes = typeReferenceConverter.LoadedTypeReferences.Select((tr) =>
        {
            var extendedDataProviderType = tr.GetType().GetInterfaces().FirstOrDefault((i) => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IExtendedCustomPersistenceReader<>))?.GetGenericArguments()[0];
            return new { TypeReference = tr, ReaderDefinitionType = extendedDataProviderType };
        }).Where((x) => x.ReaderDefinitionType is not null);

        foreach(var item in valueTypes)
        {
            // Needs a definition with both the same Id and exactly the runtime type T; with no
            // match the reference is left unpopulated.
            var typeDefinition = loadedTypeDefinitions.FirstOrDefault((td) => td.Id == item.TypeReference.Id && td.GetType() == item.ReaderDefinitionType);

            if (typeDefinition is not null)
            {
                // Call PopulateFromExtendedData on the type reference.
                item.TypeReference.GetType().GetMethod("PopulateFromExtendedData")!.Invoke(item.TypeReference, [typeDefinition, new Converters.Serializer(serializer.Options)]);
            }
        }

        // Refreshes the solution's type references once, after all extended data is populated.
        solution.RefreshTypeReferences();
    }

    private void SetSecretSettingValues(Settings settings)
    {
        var secretSettings = settings.Where((x) => x.Secret);

        foreach (var secretSetting in secretSettings)
        {
            secretSetting.Value = secretPersistence.Load(secretSetting.Id);
        }
    }

    private async Task<DomainItem> LoadItemAsync(string path, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        // The path's postfix picks the loader, for example "function" loads a process; an unknown
        // postfix throws and is not recorded as a component error.
        switch (Names.GetPostfix(path))
        {
            case "type": return await LoadCustomTypeAsync(path, progress, cancellationToken);
            case "service": return await LoadServiceAsync(path, progress, cancellationToken);
            case "folder": return await LoadFolderAsync(path, progress, cancellationToken);
            case "function": return await LoadProcessAsync(path, progress, cancellationToken);
            case "test-project": return await LoadTestProjectAsync(path, progress, cancellationToken);
            default: throw new Exception("Unknown typeidentifier " + Names.GetPostfix(path));
        }
    }

    private async Task<DomainItem> LoadTestProjectAsync(string folder, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        // The test project is a folder; its model comes from the first "*.properties" file found,
        // and First throws when there is none.
        var propertyFile = Directory.GetFiles(folder, "*.properties").First();

        var testProject = await serializer.DeserializeFileAsync<Model.TestProject>(propertyFile, cancellationToken);
        progress?.Report("Loading " + testProject.Name);

        var domainTestProject = new Domain.TestProject(testProject.Name, testProject.Id);

        // Child item paths are relative to this folder and load through LoadItemAsync, so any
        // supported item kind can nest.
        foreach (var item in testProject.Items)
            domainTestProject.Items.Add(await LoadItemAsync(Path.Combine(folder, item), progress, cancellationToken));

        return domainTestProject;
    }

    private async Task<Folder> LoadFolderAsync(string folder, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var propertyFile = Directory.GetFiles(folder, "*.properties").First();

        var folderModel = await serializer.DeserializeFileAsync<Model.Folder>(propertyFile, cancellationToken);
        progress?.Report("Loading " + folderModel.Name);

        var domainFolder = new Folder(folderModel.Name, folderModel.Id);

        // Nested items recurse exactly as in the test project loader, relative to this folder.
        foreach (var item in folderModel.Items)
            domainFolder.Items.Add(await LoadItemAsync(Path.Combine(folder, item), progress, cancellationToken));

        return domainFolder;
    }

    private async Task<Process> LoadProcessAsync(string folder, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var modelFilePath = Directory.GetFiles(folder, "*.properties").First();
        var processModel = await serializer.DeserializeFileAsync<Model.Process>(modelFilePath, cancellationToken);
        progress?.Report("Loading " + processModel.Name);

        // Parameters, result and flags are copied from the model before types and functions load.
        var process = new Process(processModel.Name, processModel.Id) { Parameters = processModel.Parameters, Result = processModel.Result, SingleInstance = processModel.SingleInstance, ProcessType = processModel.ProcessType };

        // The optional types file sits beside the properties file with ".types" appended; without
        // it nothing loads.
        await LoadTypesAsync(modelFilePath + ".types", process.TypeRegister, processModel.Name, progress, cancellationToken);

        foreach (var function in processModel.Functions)
            process.Functions.Add(await LoadFunctionAsync(folder, function, progress, cancellationToken));

        return process;
    }

    private async Task<Domain.Function> LoadFunctionAsync(string folder, Model.Function function, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        progress?.Report("Loading " + function.Name);

        // The component type is resolved through the plugin manager; data starts null and is set
        // below.
        var domainFunction = new Domain.Function(function.Name, ComponentHelpers.GetType(function.Type, pluginManager), null, function.Id);

        // A null execution path list counts as empty; each path loads its own functions
        // recursively before this function's data is read.
        foreach (var executionPath in function.ExecutionPaths ?? [])
            domainFunction.ExecutionPaths.Add(await LoadExecutionPathAsync(folder, executionPath, progress, cancellationToken));

        try
        {
            // The data file sits at function.Path relative to the folder; on failure the error is
            // handled and the function is still returned and gets its types.
            var functionDataModel = await serializer.DeserializeFileAsync<Model.FunctionData>(Path.Combine(folder, function.Path), cancellationToken);
            domainFunction.SetData(Model.FunctionData.ToDomain(functionDataModel));
        }
        catch (Exception exception)
        {
            HandleComponentLoadingException(domainFunction, exception);
        }

        await LoadTypesAsync(Path.Combine(folder, function.Path) + ".types", domainFunction.TypeRegister, function.Name, progress, cancellationToken);

        return domainFunction;
    }

    private async Task LoadTypesAsync(string filePath, TypeRegister typeRegister, string itemName, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        if (!File.Exists(filePath)) return;

        progress?.Report("Loading " + itemName);

        var typeDefinitions = await serializer.DeserializeFileAsync<IEnumerable<ITypeDefinition>>(filePath, cancellationToken);
        // The register is given every loaded Id before the definitions are merged into the shared
        // set.
        typeRegister.UpdateGeneratedIds(typeDefinitions.Select(td => td.Id));

        // Deduplication is by Id: the first definition seen with a given Id is kept and later ones
        // are dropped, even from other components.
        foreach (var typeDefinition in typeDefinitions)
        {
            // Prevent double loading due to shared types.
            if (!loadedTypeDefinitions.Any((td) => td.Id == typeDefinition.Id)) loadedTypeDefinitions.Add(typeDefinition);
        }
    }

    private async Task<ExecutionPath> LoadExecutionPathAsync(string folder, Model.ExecutionPath executionPath, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        progress?.Report("Loading " + executionPath.Name);

        var domainExecutionPath = new ExecutionPath(executionPath.Name, executionPath.Id) { PluginId = executionPath.PluginId };

        foreach (var function in executionPath.Functions)
            domainExecutionPath.Functions.Add(await LoadFunctionAsync(folder, function, progress, cancellationToken));

        return domainExecutionPath;
    }

    private async Task<CustomType> LoadCustomTypeAsync(string filePath, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        // Unlike other items, a custom type is a single file rather than a folder.
        var typeModel = await serializer.DeserializeFileAsync<Model.CustomType>(filePath, cancellationToken);

        progress?.Report("Loading " + typeModel.Name);

        var customType = new CustomType(typeModel.Name, typeModel.Id);

        AddCustomTypeProperties(customType, typeModel);

        AddCustomTypeDefinition(customType);

        return customType;
    }

    private void AddCustomTypeDefinition(CustomType customType)
    {
        // Added without the Id check that LoadTypesAsync applies, so lookups by Id may find this
        // definition or a same-Id one from a types file.
        loadedTypeDefinitions.Add(new CustomTypeDefinition(customType));
    }

    private void AddCustomTypeProperties(CustomType customType, Model.CustomType type)
    {
        foreach(var property in type.Properties)
            customType.Properties.Add(new CustomTypeProperty(property.Name, property.Type, property.Id));
    }

    private async Task<Domain.Service> LoadServiceAsync(string folder, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var modelFilePath = Directory.GetFiles(folder, "*.properties").First();
        var service = await serializer.DeserializeFileAsync<Model.Service>(modelFilePath, cancellationToken);
        progress?.Report("Loading " + service.Name);

        // Data starts null; service data is taken from the properties model itself, not a separate
        // file.
        var domainService = new Domain.Service(service.Name, ComponentHelpers.GetType(service.ServiceType, pluginManager), null, service.Id);

        // Event names are subfolders each holding a properties file, while service function names
        // are single files, both relative to the service folder.
        foreach (var name in service.Events)
            domainService.Events.Add(await LoadServiceEventAsync(Path.Combine(folder, name), progress, cancellationToken));

        foreach (var functionFileName in service.ServiceFunctions)
            domainService.ServiceFunctions.Add(await LoadServiceFunctionAsync(Path.Combine(folder, functionFileName), progress, cancellationToken));

        try
        {
            // Conversion errors are handled like function data errors, so the service still gets
            // its types loaded and is returned.
            domainService.SetData(Model.ServiceData.ToDomain(service.ServiceData));
        }
        catch (Exception exception)
        {
            HandleComponentLoadingException(domainService, exception);
        }

        await LoadTypesAsync(modelFilePath + ".types", domainService.TypeRegister, service.Name, progress, cancellationToken);

        return domainService;
    }

    /// <summary>
    /// Event functions load with this event's folder as their base, so their data files resolve
    /// relative to it.
    /// </summary>
    private async Task<ServiceEvent> LoadServiceEventAsync(string folder, IProgress<string> progress, CancellationToken cancellationToken)
    {
        var modelFilePath = Directory.GetFiles(folder, "*.properties").First();
        var serviceEvent = await serializer.DeserializeFileAsync<Model.ServiceEvent>(modelFilePath, cancellationToken);
        progress?.Report("Loading " + serviceEvent.Name);

        var domainServiceEvent = new ServiceEvent(serviceEvent.Name, serviceEvent.Id) { PluginId = serviceEvent.PluginId };

        foreach (var function in serviceEvent.Functions)
            domainServiceEvent.Functions.Add(await LoadFunctionAsync(folder, function, progress, cancellationToken));

        return domainServiceEvent;
    }

    private async Task<ServiceFunction> LoadServiceFunctionAsync(string filePath, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var serviceFunctionModel = await serializer.DeserializeFileAsync<Model.ServiceFunction>(filePath, cancellationToken);
        progress?.Report("Loading " + serviceFunctionModel.Name);

        // Only name, id and plugin id are carried over; a service function has no data of its own
        // here.
        var serviceFunction = new ServiceFunction(serviceFunctionModel.Name, serviceFunctionModel.Id) { PluginId = serviceFunctionModel.PluginId };

        return serviceFunction;
    }

    /// <remarks>
    /// Unwrap any <see cref="TargetInvocationException"/> exceptions to provide the true problem.
    /// </remarks>
    private void HandleComponentLoadingException(Domain.Component component, Exception exception)
    {
        // Only one level of TargetInvocationException is unwrapped; the error recorded or reported
        // uses the inner exception.
        Exception trueException = exception is TargetInvocationException ? exception.InnerException! : exception;
        if (solutionLoadingContext is not null)
        {
            solutionLoadingContext.AddComponentError(component.Id, trueException);
            return;
        }

        // Outside a load the error is rethrown with context; any component that is not a function
        // is labelled a service.
        var componentType = component is Domain.Function ? "function" : "service";
        throw new Exception($"Error while loading {componentType} {component.Name} of type {component.GetComponentType().AssemblyQualifiedName}: {trueException.Message}", exception);
    }

    private void ReconstituteExpressions(Solution solution)
    {
        // Components with recorded errors are skipped; scoped data is built lazily, once per
        // component and only if some property needs it.
        foreach (var component in solution.GetDescendantsOfType<Domain.Component>())
        {
            var hasErrors = solutionLoadingContext?.ComponentHasErrors(component.Id) ?? false;
            if (hasErrors)
                continue;

            var lazyScopedData = new Lazy<ScopedData>(component.GetDataInScope);

            // Any component that is not a function is treated as a service when reading its
            // properties.
            var propertyDatas = component is Domain.Function function ? function.Data.Properties : ((Domain.Service)component).Data.Properties;

            foreach(var property in propertyDatas)
            {
                var extendedDataProviderType = property.Value?.GetType().GetInterfaces().FirstOrDefault((i) => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IExtendedCustomPersistenceReader<>));

                var readerDefinitionType = extendedDataProviderType?.GetGenericArguments()[0];

                // Only values whose reader type argument is exactly ScopedData are populated here;
                // other reader types are handled by the type reference pass.
                if (readerDefinitionType == typeof(ScopedData))
                {
                    extendedDataProviderType!.GetMethod("PopulateFromExtendedData")!.Invoke(property.Value, [lazyScopedData.Value, new Converters.Serializer(serializer.Options)]);
                }
            }
        }

        // Data references are refreshed once, after every component's expressions are rebuilt.
        solution.RefreshDataReferences();
    }

    private void UpdateComponentData(Solution solution)
    {
        foreach (var component in solution.GetDescendantsOfType<Domain.Component>())
        {
            // With no loading context no errors are known, so every component keeps and updates
            // its loaded data.
            bool hasErrors = solutionLoadingContext is not null && solutionLoadingContext.ComponentHasErrors(component.Id);
            if (hasErrors)
            {
                SetComponentDataToDefault(component);
            }
            else
            {
                component.UpdateExistingData();
            }
        }
    }

    private void SetComponentDataToDefault(Domain.Component component)
    {
        // Default data comes from a fresh designer for the component; components that are neither
        // functions nor services are left unchanged.
        if (component is Domain.Function function)
            function.SetData(function.CreateDesigner(new FunctionDesignerContext(function.GetSolution(), function)).GetFunctionData());
        else if (component is Domain.Service service)
            service.SetData(service.CreateDesigner(new ServiceDesignerContext(service)).GetServiceData());
    }

    /// <summary>
    /// Provides a temporary context during loading for errors that occurred while loading components, related to an entire component.
    /// This context can include all relevant context for a component error report to the user.
    /// </summary>
    private class SolutionLoadingContext
    {
        /// <summary>
        /// A list rather than a set, so one component can hold several errors and each becomes its
        /// own DataError.
        /// </summary>
        private readonly List<(string ComponentId, Exception Exception)> componentErrors = new();

        public void AddComponentError(string componentId, Exception exception)
        {
            componentErrors.Add((componentId, exception));
        }

        public bool ComponentHasErrors(string componentId)
        {
            return componentErrors.Any((e) => e.ComponentId == componentId);
        }

        public IEnumerable<DataError> MapComponentErrors(Solution solution)
        {
            // Works as a left outer join: an error with id "a" and no component "a" still yields
            // DataError("a", exception), and one with a match uses that component's qualified
            // path.
            return componentErrors.GroupJoin(solution.GetDescendantsOfType<Domain.Component>(),
                componentError => componentError.ComponentId,
                component => component.Id,
                (componentError, components) => (componentError, components))
                .SelectMany((c) => c.components.DefaultIfEmpty(), (c, errorComponent) => new DataError(errorComponent?.QualifiedPath ?? c.componentError.ComponentId, c.componentError.Exception));
        }
   }
}
