/*
 * Turns a process's result type into a named custom type. It creates that custom type in the item
 * container from the properties of the current result type, and records the mapping from the old
 * type id to the new reference in the caller's lookup. It then rewrites the process properties so
 * "Result" points to the new type, and prunes the old type's entry from the process's
 * "properties.types" file.
 */
namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update01;

using System.Text.Json.Nodes;

internal class Constants
{
   public const string ResultVariableName = "_Result";
   public const string ReturnFunctionName = "_Return";
}

internal class ProcessUpdater : ProcessUpdaterBase
{
   public ProcessUpdater(SolutionItemFolder itemContainer, string processId, SolutionItemFolder process,
      TypeReference processResult, Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeResolver typeResolver) : base(itemContainer, processId, process,
      processResult, typeResolver)
   {
   }

   public override void CreateResultCustomType(IDictionary<string, TypeReference> updatedTypesLookup,
      out string[] itemsAddedToContainer)
   {
      var customTypeName = Process.Name + Constants.ResultVariableName;
      CreateCustomType(ItemContainer, customTypeName, GetTypeProperties(ProcessResult), out var customTypeId);
      // Adding (rather than assigning) means a result type id already in the lookup is not
      // silently replaced.
      updatedTypesLookup.Add(ProcessResult.Id, new TypeReference("Custom", customTypeId));

      itemsAddedToContainer = [customTypeName + ".type"];
   }

   protected override bool TryGetProcessTypesFile(out SolutionItemFile? processTypesFile)
   {
      return (Process.TryGetFile(Process.Name, "properties.types", out processTypesFile));
   }

   protected override bool TryUpdateProcessResult(TypeReference resultVariableType,
      out TypeReference? newProcessResult)
   {
      newProcessResult = resultVariableType;

      var processPropertiesFile = Process.GetFile(Process.Name, "properties")!;
      var processProperties = processPropertiesFile.GetContent()!;

      // The old result type is parsed before "Result" is overwritten, because its id is needed
      // below to find the stale type-info entry.
      var originalResultType = TypeReference.Parse(processProperties["Result"]!.GetValue<string>());
      processProperties["Result"] = newProcessResult.ToString();
      processPropertiesFile.SetContent(processProperties);

      // Delete existing type info for result.
      if (Process.TryGetFile(Process.Name, "properties.types", out var typeInfoFile))
      {
         var typeInfo = typeInfoFile!.GetContent()!.AsArray();
         // Entries are matched on Value.Id; only the first match is removed.
         var originalResultTypeInfo = typeInfo.FirstOrDefault(t => t!["Value"]!["Id"]!.GetValue<string>() == originalResultType.Id);
         if (originalResultTypeInfo != null)
         {
            typeInfo.Remove(originalResultTypeInfo);

            // When no entries remain, the file is deleted instead of being left as an empty array.
            if (typeInfo.Count == 0)
               typeInfoFile.Delete();
            else
               typeInfoFile.SetContent(typeInfo);
         }
      }

      return true;
   }
}
