/*
 * Finds, renames and removes the JSON keys in a string value that correspond to properties of a
 * given type. GetPropertyPairs walks the parsed JSON alongside the type reference and yields each
 * known key with its type property, parent object and key name. The three public operations filter
 * these pairs by property id. Update and remove parse the stored string again and return a new
 * compact JSON string, leaving Value unchanged.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers;

internal class JsonTypePropertyReferenceParser : TypePropertyReferenceParser<string>
{
    public JsonTypePropertyReferenceParser(string value, ITypeReference typeReference) : base(value, typeReference) { }

    public override IEnumerable<TypePropertyReference> GetTypePropertyReferences()
    {
        var typeProperties = GetPropertyPairs(JsonSerializer.Deserialize<JsonNode>(Value))
            .Select(p => new TypePropertyReference(p.TypeProperty));

        // Distinct removes repeats, such as the same property appearing in several list elements,
        // using TypePropertyReference equality.
        return typeProperties.Distinct();
    }

    public override object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
    {
        var json = JsonNode.Parse(Value);

        // Pairs are matched by the old property's Id, so every occurrence at any depth is renamed.
        var propertiesToUpdate = GetPropertyPairs(json).Where(property => property.TypeProperty.Id == old.Id);
        foreach (var updateProperty in propertiesToUpdate)
        {
            updateProperty.Rename(@new.Name);
        }

        return JsonSerializer.Serialize(json, new JsonSerializerOptions { WriteIndented = false });
    }
        
    public override object RemoveTypePropertyReference(TypePropertyReference propertyToRemoveReference)
    {
        var json = JsonNode.Parse(Value);

        var propertiesToRemove = GetPropertyPairs(json).Where(property => property.TypeProperty.Id == propertyToRemoveReference.Id);
        foreach (var updateProperty in propertiesToRemove)
        {
            updateProperty.Remove();
        }

        return JsonSerializer.Serialize(json, new JsonSerializerOptions { WriteIndented = false });
    }

    IEnumerable<JsonProperty> GetPropertyPairs(JsonNode json)
    {
        return GetPropertyPairs(json, TypeReference);
    }

    static IEnumerable<JsonProperty> GetPropertyPairs(JsonNode json, ITypeReference typeReference)
    {
        // Arrays, primitives and null at this level yield nothing, so a top-level JSON array
        // produces no pairs.
        if (json is not JsonObject)
        {
            yield break;
        }

        // ToArray takes a snapshot because callers rename or remove entries of this same object
        // while this lazy sequence is still being enumerated.
        foreach (var jsonProperty in json.AsObject().ToArray())
        {
            // Keys the type does not know are skipped together with everything beneath them.
            // Example: for a type whose address property has a street property, JSON with keys
            // address (holding street) and x yields address, then street, and ignores x.
            var typeProperty = typeReference.GetProperty(jsonProperty.Key);
            if (typeProperty is not null)
            {
                yield return new JsonProperty(typeProperty, jsonProperty.Value) { ParentObject = json.AsObject(), Key = jsonProperty.Key };
            }
            else
            {
                continue;
            }

            //if property is object, recurse into its children
            if (jsonProperty.Value is JsonObject)
            {
                foreach (var subProperty in GetPropertyPairs(jsonProperty.Value, typeProperty.TypeReference))
                {
                    yield return subProperty;
                }
            }
            else if (jsonProperty.Value is JsonArray && typeProperty.TypeReference.IsList)
            {
                var listProperties = jsonProperty.Value.AsArray().OfType<JsonObject>()
                    .SelectMany(o => GetPropertyPairs(o, typeProperty.TypeReference.GetEnumerableContentType()));

                foreach(var listProperty in listProperties)
                {
                    yield return listProperty;
                }
            }
        }
    }

    class JsonProperty
    {
        public JsonProperty(ITypeProperty typeProperty, JsonNode jsonNode)
        {
            TypeProperty = typeProperty;
            JsonNode = jsonNode;
        }

        public ITypeProperty TypeProperty { get; }
        public JsonNode JsonNode { get; }
        public JsonObject ParentObject { get; init; } = null!;
        public string Key { get; init; } = "";

        /// <summary>
        /// Every entry is detached and then re-added, because a JSON node can belong to only one
        /// parent. Doing it this way puts the new key at the old key's position. Example: renaming
        /// b in {a, b, c} gives {a, new, c}.
        /// </summary>
        public void Rename(string newPropertyName)
        {
            var jsonObject = ParentObject;

            var remainingProperties = jsonObject.ToList();
            foreach (var remaingingProperty in remainingProperties)
            {
                jsonObject.Remove(remaingingProperty.Key);
            }

            var indexOfOldProperty = remainingProperties.FindIndex(a => a.Key == TypeProperty.Name);
            remainingProperties.RemoveAt(indexOfOldProperty);
            remainingProperties.Insert(indexOfOldProperty, new KeyValuePair<string, JsonNode>(newPropertyName, JsonNode));

            foreach (var remaingingProperty in remainingProperties)
            {
                jsonObject.Add(remaingingProperty);
            }
        }

        public void Remove()
        {
            // The parent object and key are kept, since a JSON null value has no node.
            ParentObject.Remove(Key);
        }
    }
}
