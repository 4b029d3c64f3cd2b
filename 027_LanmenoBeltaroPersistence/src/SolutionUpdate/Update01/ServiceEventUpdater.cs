using System.Text.Json.Nodes;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update01;

/// <summary>
/// Provides methods to update service event execution paths and related solution items for solution update version 1, including creating
/// and updating result custom types and updating references to those types in solution items.
/// </summary>
/// <remarks>Instances of this class are used internally during the solution update process to ensure that
/// service events in the solution conform to the new result custom type requirements. This class should not be used
/// directly by application consumers. All operations are intended to be performed as part of the broader solution
/// update workflow.</remarks>
internal class ServiceEventUpdater : ProcessUpdaterBase
{
    private readonly SolutionItemFolder service;

    /// <summary>
    /// Initializes a new instance of the ServiceEventUpdater class for updating service event execution paths and
    /// related result types within a solution.
    /// </summary>
    /// <param name="itemContainer">The solution item container that holds the process and related items to be updated.</param>
    /// <param name="service">The solution item folder representing the service that owns the event.</param>
    /// <param name="eventId">The unique identifier of the event to update.</param>
    /// <param name="event">The solution item folder representing the event to be updated.</param>
    /// <param name="eventResult">The type reference describing the result of the event processing.</param>
    /// <param name="typeResolver">The type resolver used to resolve type references during the update process.</param>
    public ServiceEventUpdater(
        SolutionItemFolder itemContainer,
        SolutionItemFolder service,
        string eventId,
        SolutionItemFolder @event,
        TypeReference eventResult,
        ITypeResolver typeResolver)
        : base(itemContainer, eventId, @event, eventResult, typeResolver)
    {
        this.service = service;
    }

    /// <summary>
    /// Creates a custom type for the process result and registers it in the lookup of updated types.
    /// </summary>
    /// <remarks>The method creates a new custom type based on the structure of the process result. Property types
    /// that are not user selectable get their own generated custom types first, so that the result custom type can
    /// reference them. Generated types are organised in a dedicated folder within the service's types folder.</remarks>
    /// <param name="updatedTypesLookup">A mapping of type names to their updated type references, used to resolve and register new or modified
    /// types during the update process.</param>
    /// <param name="itemsAddedToContainer">When this method returns, contains the file name of the service's types folder if it was newly added to
    /// the solution item container; otherwise, an empty array.</param>
    public override void CreateResultCustomType(
        IDictionary<string, TypeReference> updatedTypesLookup,
        out string[] itemsAddedToContainer)
    {
        // The folder is named after the service, so every event of the same service shares one
        // types folder and only the first event's run adds it to the container.
        string typesFolderName = service.Name + "_Types";

        CreateOrGetFolder(ItemContainer, typesFolderName, out SolutionItemFolder typesFolder, out SolutionItemFile typesFolderPropertiesFile, out bool typesFolderExists);
        // A folder that already existed is already listed in the container, so listing it again
        // would duplicate the entry.
        itemsAddedToContainer = typesFolderExists ? [] : [typesFolderName + ".folder"];

        List<string> itemsAddedToTypesFolder = [];
        SolutionItemFolder generatedTypesFolder;
        List<string> itemsAddedToGeneratedTypesFolder;
        Dictionary<TypeReference, TypeReference> generatedTypesMapping;

        IEnumerable<TypeProperty> resultTypeProperties = GetTypeProperties(ProcessResult);
        // This is lazy, so Any and the loop below each re-run GetTypeProperties; they must see the
        // same result for both to agree.
        IEnumerable<TypeReference> genericUserTypes = resultTypeProperties.Select(p => p.Type).Where(t => !t.IsUserSelectableType);
        if (genericUserTypes.Any())
        {
            // Assigned only in this branch; the local functions that read it are called only from
            // inside it, so it is never read unassigned.
            generatedTypesMapping = [];
            CreateOrGetFolder(typesFolder, "GeneratedTypes", out generatedTypesFolder, out SolutionItemFile generatedTypesFolderPropertiesFile, out bool generatedTypesFolderExists);
            if (!generatedTypesFolderExists)
            {
                itemsAddedToTypesFolder.Add("GeneratedTypes.folder");
            }

            itemsAddedToGeneratedTypesFolder = [];

            // Create the generated type custom types ahead of the result type custom type, since it will need to reference any newly created generated types
            foreach (TypeReference genericUserType in genericUserTypes)
            {
                TypeReference newUserType = CreateAndRegisterGeneratedCustomType(genericUserType);
                // TryAdd keeps the first mapping when two properties share the same type, so the
                // second call, which found the existing file, adds nothing.
                generatedTypesMapping.TryAdd(genericUserType, newUserType);
            }

            // Written after the loop because nested generated types append to this list while the
            // loop runs.
            AddItemsToFolder(generatedTypesFolderPropertiesFile, itemsAddedToGeneratedTypesFolder);

            // Update the result type properties based on the generated types that were just created
            resultTypeProperties = resultTypeProperties.Select(UpdateResultProcessTypeProperty);
        }

        // Create the result type custom type
        string customTypeName = Process.Name + "_Result";
        // Written after the generated types so the result type refers to their new Custom ids
        // rather than the original types.
        _ = CreateCustomType(typesFolder, customTypeName, resultTypeProperties, out string customTypeId);
        // Add throws on a duplicate key; the caller skips updaters whose result id is already in
        // the lookup.
        updatedTypesLookup.Add(ProcessResult.Id, new TypeReference("Custom", customTypeId, 0));
        itemsAddedToTypesFolder.Add(customTypeName + ".type");

        AddItemsToFolder(typesFolderPropertiesFile, itemsAddedToTypesFolder);

        TypeReference CreateAndRegisterGeneratedCustomType(TypeReference type)
        {
            // Compiled types are named after their runtime type, and GetType throws if it can't be
            // loaded; others use "_" plus the id, e.g. id "abc" gives "_abc".
            string typeName = type.TypeKind == "Compiled" ? Type.GetType(type.Id, true)!.Name : "_" + type.Id;
            string typeId;
            if (generatedTypesFolder.TryGetFile(typeName, "type", out SolutionItemFile? typeFile))
            {
                // An existing generated type is reused by name, so its properties are not
                // regenerated and nothing is added to the folder list.
                typeId = typeFile!.GetContent()["Id"]!.GetValue<string>();
            }
            else
            {
                // The file is created before its properties are filled, so a recursive reference
                // back to this type finds the file and stops instead of looping forever.
                typeFile = CreateCustomType(generatedTypesFolder, typeName, Enumerable.Empty<TypeProperty>(), out typeId);
                // Non-selectable property types are replaced with their own generated types,
                // recursing through nested structures.
                IEnumerable<TypeProperty> typeProperties = GetTypeProperties(type).Select(UpdateGeneratedTypeProperty);
                JsonNode typeContent = typeFile.GetContent();
                typeContent["Properties"] = new JsonArray(typeProperties.Select(p => new JsonObject
                {
                    ["Id"] = IdGenerator.Generate(),
                    ["Name"] = p.Name,
                    ["Type"] = p.Type.ToString()
                }).ToArray());
                typeFile.SetContent(typeContent);
                itemsAddedToGeneratedTypesFolder.Add(typeName + ".type");
            }

            // The same type can be reached from several properties or events, so it is registered
            // only once.
            if (!updatedTypesLookup.ContainsKey(type.Id))
            {
                updatedTypesLookup.Add(type.Id, new TypeReference("Custom", typeId, 0));
            }

            // The lookup entry uses list depth 0 while the returned reference keeps the original
            // depth, e.g. a list of lists stays depth 2.
            return new TypeReference("Custom", typeId, type.ListDepth);
        }

        TypeProperty UpdateGeneratedTypeProperty(TypeProperty p)
        {
            return p.Type.IsUserSelectableType ? p : new TypeProperty(p.Name, CreateAndRegisterGeneratedCustomType(p.Type));
        }

        TypeProperty UpdateResultProcessTypeProperty(TypeProperty p)
        {
            return generatedTypesMapping.TryGetValue(p.Type, out TypeReference? generatedType) ? new TypeProperty(p.Name, generatedType) : p;
        }
    }

    /// <summary>
    /// Retrieves the file used to store process type definitions from the associated service folder.
    /// </summary>
    /// <param name="processTypesFile">When this method returns, contains the file that stores process type definitions if found; otherwise, null.
    /// This parameter is passed uninitialized.</param>
    /// <returns>true if the file containing process type definitions exists within the service folder; otherwise, false.</returns>
    protected override bool TryGetProcessTypesFile(out SolutionItemFile? processTypesFile)
    {
        // Service event types live in the service's own properties.types file, not in the event
        // folder.
        return service.TryGetFile(service.Name, "properties.types", out processTypesFile);
    }

    /// <summary>
    /// Determines whether the process result type should be updated based on the specified result variable type.
    /// </summary>
    /// <param name="resultVariableType">The type reference representing the result variable type to consider for updating the process result.</param>
    /// <param name="newProcessResult">When this method returns, contains the updated type reference for the process result if applicable; otherwise,
    /// null.</param>
    /// <returns>true if the process result type was updated; otherwise, false.</returns>
    protected override bool TryUpdateProcessResult(TypeReference resultVariableType, out TypeReference? newProcessResult)
    {
        newProcessResult = null;
        // Always false, so service event results keep their declared type.
        return false; // The process result is final and can't be updated based on compilation results
    }

    /// <summary>
    /// Retrieves an existing folder with the specified name from the item container, or creates a new folder if it
    /// does not exist.
    /// </summary>
    /// <param name="itemContainer">The container in which to locate or create the folder.</param>
    /// <param name="folderName">The name of the folder to retrieve or create.</param>
    /// <param name="folder">When this method returns, contains the retrieved or newly created <see
    /// cref="SolutionItemFolder"/> instance.</param>
    /// <param name="folderProperties">When this method returns, contains the properties file associated with the folder.</param>
    /// <param name="didExist">When this method returns, contains <see langword="true"/> if the folder already existed; otherwise, <see
    /// langword="false"/>.</param>
    private static void CreateOrGetFolder(SolutionItemFolder itemContainer, string folderName, out SolutionItemFolder folder, out SolutionItemFile folderProperties, out bool didExist)
    {
        // Returns the folder and its properties file together so the caller can append new item
        // names later.
        if (itemContainer.TryGetFolder(folderName, "folder", out folder!))
        {
            folderProperties = folder.GetFile(folderName, "properties");
            didExist = true;   
        }
        else
        {
            folder = itemContainer.CreateSolutionItemFolder(folderName, "folder");
            folderProperties = folder.CreateSolutionItemFile(folderName, "properties");
            // A new folder starts with an empty Items array so AddItemsToFolder can append to it.
            folderProperties.SetContent(new JsonObject
            {
                ["Id"] = IdGenerator.Generate(),
                ["Name"] = folderName,
                ["Items"] = new JsonArray()
            });
            didExist = false;
        }
    }

    /// <summary>
    /// Appends the specified items to the end of the "Items" array in the given folder's properties file.
    /// </summary>
    /// <param name="folderPropertiesFile">The solution item file representing the folder properties to update. Cannot be null.</param>
    /// <param name="itemsToAdd">A collection of item strings to add to the "Items" array in the folder properties. Cannot be null.</param>
    private static void AddItemsToFolder(SolutionItemFile folderPropertiesFile, IEnumerable<string> itemsToAdd)
    {
        JsonNode content = folderPropertiesFile.GetContent();
        JsonArray items = content["Items"]!.AsArray();
        foreach (string item in itemsToAdd)
        {
            items.Add(item);
        }

        // Content must be written back with SetContent for the change to be stored.
        folderPropertiesFile.SetContent(content);
    }
}
