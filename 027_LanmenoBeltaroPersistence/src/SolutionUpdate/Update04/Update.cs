namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update04;

using System.Text.Json;
using System.Text.Json.Nodes;
using System.Globalization;

/// <summary>
/// Updates a solution that has models from version 5.9.17 or earlier.
/// </summary>
internal class Update : IUpdate
{
   public int Version => 4;
   
   public PackageUpdate[] PackageUpdates => [];
   
   public void UpdateSolution(SolutionItemFolder solution, Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeResolver typeResolver)
   {
      var structuredTypeReferenceLookup = new Dictionary<string, StructuredTypeReference>();
      // The lookup is filled across the whole solution before any value is fixed, so function
      // inputs can name a structured type defined in any folder.
      PopulateStructuredTypeReferencesLookup(solution, structuredTypeReferenceLookup);
      
      FixJsonValues(solution, structuredTypeReferenceLookup);
   }

   private void PopulateStructuredTypeReferencesLookup(
      SolutionItemFolder itemContainer,
      IDictionary<string, StructuredTypeReference> structuredTypeReferenceLookup)
   {
      // Returns the shared instance for an id, creating an empty one on first sight. A property
      // can therefore refer to a type whose file is read later, and its properties are filled in
      // when that file is reached.
      StructuredTypeReference GetStructuredTypeReference(string typeReferenceId)
      {
         if (!structuredTypeReferenceLookup.TryGetValue(typeReferenceId, out var result))
            structuredTypeReferenceLookup.Add(typeReferenceId, result = new StructuredTypeReference(typeReferenceId));

         return result;
      }
      
      // Child folders are visited first, so nested type definitions are registered before this
      // folder's own files.
      foreach (var childFolder in itemContainer.GetFolders().Where(f => f.ItemType == "folder"))
         PopulateStructuredTypeReferencesLookup(childFolder, structuredTypeReferenceLookup);

      // First we parse ".type" (custom types) files, which contain user-defined types.
      foreach (var typeFile in itemContainer.GetFiles().Where(f => f.ItemType == "type"))
      {
         var typeObject = typeFile.GetContent()!;
         var recordTypeId = typeObject["Id"]!.GetValue<string>();

         var recordType = GetStructuredTypeReference(recordTypeId);
         
         foreach (var property in typeObject["Properties"]!.AsArray())
            recordType.Properties.Add(new TypeProperty(
               property!["Name"]!.GetValue<string>(),
               ParseTypeReference(property["Type"]!.GetValue<string>(), GetStructuredTypeReference)));
      }
      
      // Next, we parse ".types" files, which contain compiled enumeration types and generated record types.
      var functions = itemContainer.GetFolders().Where(f => f.ItemType == "function");
      var services = itemContainer.GetFolders().Where(f => f.ItemType == "service");

      foreach (var typeObject in functions
                  .Concat(services)
                  .SelectMany(f => f.GetFiles().Where(c => c.ItemType.EndsWith(".types")))
                  .SelectMany(f => f.GetContent()!.AsArray().Select(t => t!["Value"]!.AsObject())))
      {
         var recordType = GetStructuredTypeReference(typeObject["Id"]!.GetValue<string>());
         
         foreach (var property in typeObject["Properties"]!.AsArray())
            recordType.Properties.Add(new TypeProperty(
               property!["Name"]!.GetValue<string>(),
               ParseTypeReference(property["Type"]!.GetValue<string>(), GetStructuredTypeReference)));
      }
   }

   private void FixJsonValues(
      SolutionItemFolder itemContainer,
      IReadOnlyDictionary<string, StructuredTypeReference> structuredTypeReferenceLookup)
   {
      foreach (var childFolder in itemContainer.GetFolders().Where(f => f.ItemType == "folder"))
         FixJsonValues(childFolder, structuredTypeReferenceLookup);

      var functions = itemContainer.GetFolders().Where(f => f.ItemType == "function");
      var services = itemContainer.GetFolders().Where(f => f.ItemType == "service");

      foreach (var fileFromFunction in functions
                  .Concat(services.SelectMany(f => f.GetFolders().Where(c => c.ItemType == "event")))
                  .SelectMany(f => f.GetFiles().Where(c => c.ItemType == "function")))
      {
         var dirty = false;
         var function = fileFromFunction.GetContent()!;

         foreach (var inputVariable in function["Properties"]!.AsArray())
         {
            // Indexing the lookup throws KeyNotFoundException when an input names a custom or
            // generated type that no type file defined.
            var typeReference = ParseTypeReference(inputVariable!["Type"]!.GetValue<string>(), typeReferenceId => structuredTypeReferenceLookup[typeReferenceId]);
            // Only structured and list inputs hold JSON text. Inputs of any other type are left
            // unchanged.
            if (typeReference is StructuredTypeReference or ListTypeReference)
            {
               JsonNode? parsedExpression = null;
               // The value is either a plain string or an object whose "ParsedExpression" holds
               // the text. The flag records which form it was, so the fixed text is written back
               // to the same place.
               var possibleVariableDefinition = inputVariable["Value"] is JsonObject jo && jo.TryGetPropertyValue("ParsedExpression", out parsedExpression);
               var inputValue = possibleVariableDefinition ? parsedExpression!.GetValue<string>() : (inputVariable["Value"] as JsonValue)?.GetValue<string>();
               
               if (inputValue != null)
               {
                  JsonNode? json = null;

                  // Text that is not valid JSON, such as an expression, is skipped silently rather
                  // than failing the update.
                  try
                  {
                     json = JsonNode.Parse(inputValue);
                  }
                  catch (JsonException)
                  {
                  }

                  if (json != null && TryFixJsonValues(ref json, typeReference))
                  {
                     dirty = true;

                     if (possibleVariableDefinition)
                        inputVariable["Value"]!.AsObject()["ParsedExpression"] = json.ToJsonString();
                     else
                        inputVariable["Value"] = json.ToJsonString();
                  }
               }
            }
         }

         // A file is written back only when at least one input changed, so unchanged files keep
         // their original content.
         if (dirty)
            fileFromFunction.SetContent(function);
      }
   }

   private bool TryFixJsonValues(ref JsonNode value, ITypeReference typeReference)
   {
      switch (typeReference)
      {
         // All values are serialized as strings in the serialized form of wires. If the type
         // reference is a compiled type we should treat it like a value type and deserialize it.
         case CompiledTypeReference compiledTypeReference:
         {
            // Only string values are converted. A value that is already a boolean or number
            // returns false, so running this step twice changes nothing.
            if (value is not JsonValue jsonValue
                || jsonValue.GetValue<JsonElement>().ValueKind != JsonValueKind.String)
               return false;

            // Decimal and double values are parsed with the invariant culture, so "1.5" gives the
            // same number whatever the machine's decimal separator.
            var valueString = value.GetValue<string>();
            
            if (compiledTypeReference.Type == typeof(bool))
            {
               if (bool.TryParse(valueString, out var b))
               {
                  // Assigning through ref puts a new node in place of the string. The caller must
                  // then put it back into its parent.
                  value = b;
                  return true;
               }
            }
            else if (compiledTypeReference.Type == typeof(long))
            {
               if (long.TryParse(valueString, out var i))
               {
                  value = i;
                  return true;
               }
            }
            else if (compiledTypeReference.Type == typeof(byte))
            {
               if (byte.TryParse(valueString, out var b))
               {
                  value = b;
                  return true;
               }
            }
            else if (compiledTypeReference.Type == typeof(decimal))
            {
               if (decimal.TryParse(valueString, NumberStyles.Number, CultureInfo.InvariantCulture, out var d))
               {
                  value = d;
                  return true;
               }
            }
            else if (compiledTypeReference.Type == typeof(double))
            {
               if (double.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var d))
               {
                  value = d;
                  return true;
               }
            }

            // Compiled types not listed above, and strings that fail to parse (e.g. "yes" for a
            // bool, "300" for a byte), are left as strings.
            return false;
         }
         // Structured types are stored as JSON objects, so we should fix their properties.
         case StructuredTypeReference structuredTypeReference:
         {
            if (value is not JsonObject jsonObject)
               return false;
            
            var dirty = false;
            
            // Properties missing from the object are skipped. JSON properties that the type does
            // not declare are never visited.
            foreach (var typeProperty in structuredTypeReference.Properties)
               if (jsonObject.TryGetPropertyValue(typeProperty.Name, out var propertyValue)
                   && TryFixJsonValues(ref propertyValue!, typeProperty.TypeReference))
               {
                  // If the property has no parent, it was replaced by a new node,
                  // so we need to set the property again in its parent.
                  if (propertyValue.Parent == null)
                     jsonObject[typeProperty.Name] = propertyValue;

                  dirty = true;
               }
            
            return dirty;
         }
         // Lists are stored as JSON arrays, so we should fix their items.
         case ListTypeReference listTypeReference:
         {
            if (value is not JsonArray jsonArray)
               return false;

            var dirty = false;

            for (var i = 0; i < jsonArray.Count; i++)
            {
               var item = jsonArray[i]!;
               if (TryFixJsonValues(ref item!, listTypeReference.EnumerableType))
               {
                  // If the item has no parent, it was replaced by a new node,
                  // so we need to set the item again in its parent.
                  if (item.Parent == null)
                     jsonArray[i] = item;

                  dirty = true;
               }
            }

            return dirty;
         }
         // All values in the serialized Beltaro process are serialized as strings,
         // so we don't know what a Beltaro value would originally be serialized as.
         // It could be a string or a number, so we have to give up here.
         case BeltaroTypeReference:
            return false;
         default:
            // Every kind of reference that ParseTypeReference produces is handled above, so this
            // throws only for a new kind that is not covered here.
            throw new Exception($"Unhandled type reference kind: {typeReference.GetType()}");
      }
   }

   private static void ParseTypeReference(string typeReferenceString,
      out string typeKind, out string typeReferenceId)
   {
      // The text is split at the first colon, so "List:Custom:abc" gives the kind "List" and the
      // rest "Custom:abc". With no colon, IndexOf returns -1 and the slice throws.
      var colonIndex = typeReferenceString.IndexOf(':');
      typeKind = typeReferenceString[..colonIndex];
      typeReferenceId = typeReferenceString[(colonIndex + 1)..];
   }
   
   private static ITypeReference ParseTypeReference(
      string typeReferenceString,
      Func<string, StructuredTypeReference> getStructuredTypeReference)
   {
      ITypeReference GetCompiledTypeReference(string typeReferenceId)
      {
         // Ids starting with "Beltaro." are not resolved as .NET types, since their original JSON
         // form cannot be recovered.
         if (typeReferenceId.StartsWith("Beltaro."))
            return new BeltaroTypeReference();
         
         // An id without a comma is treated as a short System type name, e.g. "Int64" becomes
         // System.Int64. Type.GetType returns null for an unknown name, and the null check is
         // suppressed.
         return new CompiledTypeReference(Type.GetType(typeReferenceId.Contains(',')
            ? typeReferenceId
            : $"System.{typeReferenceId}")!);
      }

      ParseTypeReference(typeReferenceString, out var typeKind, out var typeReferenceId);

      return typeKind switch
      {
         "Compiled" or "Resource" => GetCompiledTypeReference(typeReferenceId),
         "Custom" or "Generated" => getStructuredTypeReference(typeReferenceId),
         "List" => new ListTypeReference(ParseTypeReference(typeReferenceId, getStructuredTypeReference)),
         _ => throw new Exception($"Unhandled type kind: {typeKind}")
      };
   }
}
