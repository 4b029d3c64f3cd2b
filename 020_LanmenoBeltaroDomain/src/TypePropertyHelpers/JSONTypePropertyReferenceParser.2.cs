/*
 * Reads and renames properties of a typed object stored as JSON text, guided by an ITypeReference.
 * The recursive walk pairs each JSON member with the type property of the same name. It descends
 * into nested objects, and into object elements of arrays when the type is a list. Members with no
 * matching type property are skipped along with their subtrees. Reading returns the distinct type
 * properties found, and updating renames every member of the old property and returns the JSON
 * without indentation.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers
{
    internal class JSONTypePropertyReferenceParser : TypePropertyReferenceParser<string>
    {
        public JSONTypePropertyReferenceParser(string value, ITypeReference typeReference)
            : base(value, typeReference) { }

        public override IEnumerable<TypePropertyReference> GetTypePropertyReferences()
        {
            JsonNode jsonToParse = JsonSerializer.Deserialize<JsonNode>(Value);
            // Distinct works on TypePropertyReference values, so their equality decides whether a
            // property seen in several array elements is listed once.
            var refs = GetPropertyPairs(jsonToParse).Select(p => new TypePropertyReference(p.TypeProperty));
            return refs.Distinct();
        }

        public override object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
        {
            JsonNode jsonToParse = JsonNode.Parse(Value);
            // Every occurrence of the old property is renamed, for example the same field in each
            // element of a list.
            var properties = GetPropertyPairs(jsonToParse)
                .Where(property => property.TypeProperty.Id == old.Id);
            foreach (var property in properties)
                property.RenameProperty(@new.Name);

            // WriteIndented false gives compact output on a single line.
            var options = new JsonSerializerOptions { WriteIndented = false };
            return JsonSerializer.Serialize(jsonToParse, options);
        }

        IEnumerable<JsonProperty> GetPropertyPairs(JsonNode json)
        {
            return GetPropertyPairs(json, TypeReference);
        }

        static IEnumerable<JsonProperty> GetPropertyPairs(JsonNode json, ITypeReference typeReference)
        {
            if (!(json is JsonObject))
            {
                yield break;
            }

            // ToArray takes a snapshot of the members, so renaming members of this object while
            // the lazy enumeration is paused does not disturb the loop.
            foreach (var jsonProperty in ((JsonObject)json).ToArray())
            {
                ITypeProperty typeProperty = typeReference.GetProperty(jsonProperty.Key);

                if (typeProperty == null)
                    continue;

                // ParentObject is recorded so that a rename can rebuild the object that holds this
                // member.
                yield return new JsonProperty(typeProperty, jsonProperty.Value) { ParentObject = (JsonObject)json };

                if (jsonProperty.Value is JsonObject)
                {
                    foreach (var pair in GetPropertyPairs(jsonProperty.Value, typeProperty.TypeReference))
                    {
                        yield return pair;
                    }
                }
                else if (jsonProperty.Value is JsonArray && typeProperty.TypeReference.IsList)
                {
                    // Elements of the array that are not objects, such as numbers or strings, are
                    // skipped. Object elements are walked against the list's element type.
                    var properties = jsonProperty.Value.AsArray().OfType<JsonObject>()
                                        .SelectMany(o => GetPropertyPairs(o, typeProperty.TypeReference.GetEnumerableContentType()));
                    foreach (var property in properties)
                    {
                        yield return property;
                    }
                }
            }
        }

        private class JsonProperty
        {
            public JsonProperty(ITypeProperty typeProperty, JsonNode jsonNode)
            {
                TypeProperty = typeProperty;
                JsonNode = jsonNode;
            }

            public ITypeProperty TypeProperty { get; }

            public JsonNode JsonNode { get; }

            public JsonObject ParentObject { get; set; }

            /// <summary>
            /// JsonObject has no rename. All members are removed, which also detaches their nodes
            /// so they can be added again, and then re-added in their original order with the new
            /// key at the same index.
            /// </summary>
            public void RenameProperty(string newPropertyName)
            {
                var parentObject = ParentObject;
                var children = parentObject.ToList();
                foreach (var child in children)
                {
                    parentObject.Remove(child.Key);
                }

                // Finds the member by the type property's current name.
                var indexOfAmendedChild = children.FindIndex(a => a.Key == TypeProperty.Name);
                children.RemoveAt(indexOfAmendedChild);
                children.Insert(indexOfAmendedChild, new KeyValuePair<string, JsonNode>(newPropertyName, JsonNode));

                foreach (var child in children)
                {
                    parentObject.Add(child);
                }
            }
        }
    }
}
