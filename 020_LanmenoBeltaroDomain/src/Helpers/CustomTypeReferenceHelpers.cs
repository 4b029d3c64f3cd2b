/*
 * Walks graphs of type references to find, unwrap or swap custom type references.
 * GetCustomTypeReferences collects every custom type reachable through the properties and list
 * contents of generated types. TryGetEnumerableCustomTypeReference peels nested generated lists
 * down to a custom type and counts the levels. TryUpdateCustomTypeReference rebuilds a type graph
 * with one custom type replaced, using builders from the supplied factory. The recursive walks
 * carry state shared across the whole call: an Id set, or two dictionaries for types under
 * construction and types already rebuilt, so cyclic and shared types are handled once.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    public static class CustomTypeReferenceHelpers
    {
        /// <summary>
        /// Input that is not an ITypeReference gives an empty list. Custom types are not
        /// deduplicated, so one used by two properties appears twice.
        /// </summary>
        public static IEnumerable<CustomTypeReference.ICustomTypeReference> GetCustomTypeReferences(this object item)
        {
            var customTypeReferences = new List<CustomTypeReference.ICustomTypeReference>();
            if (item is ITypeReference typeReference)
            {
                ExtractCustomTypeReferences(typeReference, customTypeReferences, []);
            }
            return customTypeReferences;
        }

        /// <summary>
        /// Examples: a list of lists of custom type C yields C with a count of 2, and C itself
        /// yields a count of 0. Anything that does not bottom out in a custom type through
        /// generated lists returns false with a null reference.
        /// </summary>
        public static bool TryGetEnumerableCustomTypeReference(this object item, out CustomTypeReference.ICustomTypeReference customTypeReference, out int enumerableCount)
        {
            enumerableCount = 0;
            customTypeReference = GetEnumerableCustomTypeReference(item, ref enumerableCount);
            return customTypeReference != null;
        }

        /// <summary>
        /// When no match is found, the method returns false, but updatedTypeReference can still
        /// hold a freshly rebuilt copy of the graph, so callers should go by the return value.
        /// </summary>
        public static bool TryUpdateCustomTypeReference(object item, CustomTypeReference.ICustomTypeReference @new, CustomTypeReference.ICustomTypeReference old, ITypeReferenceFactory typeReferenceFactory, out ITypeReference updatedTypeReference)
        {
            updatedTypeReference = null;
            if (item is not ITypeReference typeReference)
                return false;

            bool didUpdate = false;
            updatedTypeReference = UpdateCustomTypeReference(typeReference, @new, old, typeReferenceFactory, [], [], ref didUpdate);
            return didUpdate;
        }

        /// <summary>
        /// A custom type equal to old becomes new and sets didUpdate. Null and compiled types come
        /// back unchanged, and lists are recreated around their updated content. Any other type is
        /// rebuilt property by property through a new builder.
        /// </summary>
        private static ITypeReference UpdateCustomTypeReference(ITypeReference typeReference, CustomTypeReference.ICustomTypeReference @new, CustomTypeReference.ICustomTypeReference old, ITypeReferenceFactory typeReferenceFactory, Dictionary<string, ITypeReferenceBuilder> typeBuildersInUse, Dictionary<string, ITypeReference> processedGeneratedTypes, ref bool didUpdate)
        {
            if (typeReference is CustomTypeReference.ICustomTypeReference customTypeReference)
            {
                if (customTypeReference.Equals(old))
                {
                    didUpdate = true;
                    return @new;
                }
                return customTypeReference;
            }

            if (typeReference == null || typeReference.IsCompiled)
                return typeReference;

            // Lists are recreated even when their content did not change, and they are never
            // stored in either dictionary.
            if (typeReference.IsEnumerable)
                return typeReferenceFactory.CreateList(UpdateCustomTypeReference(typeReference.GetEnumerableContentType(), @new, old, typeReferenceFactory, typeBuildersInUse, processedGeneratedTypes, ref didUpdate));

            // A type reached through several properties gets the same rebuilt instance.
            if (processedGeneratedTypes.TryGetValue(typeReference.Id, out ITypeReference existingValue))
                return existingValue;

            // A type still being built, reached again through lists of lists of it, takes the type
            // its builder is creating, so the cycle is kept.
            if (typeBuildersInUse.TryGetValue(typeReference.Id, out ITypeReferenceBuilder builderInUse))
                return builderInUse.CreateTypeReference();

            var newBuilder = typeReferenceFactory.CreateBuilder();
            // The builder is registered before the properties are visited, so a property pointing
            // back to this type is wired to the builder rather than recursing forever.
            typeBuildersInUse.Add(typeReference.Id, newBuilder);
            foreach (var property in typeReference.GetProperties())
            {
                if (typeBuildersInUse.ContainsKey(property.TypeReference.Id))
                {
                    // A direct reference to a type under construction links its builder as a
                    // non-list property with Read | Write access.
                    newBuilder.AddProperty(property.Name, typeBuildersInUse[property.TypeReference.Id], false, AccessType.Read | AccessType.Write);
                }
                else if (property.TypeReference.IsEnumerable && typeBuildersInUse.ContainsKey(property.TypeReference.GetEnumerableContentType().Id))
                {
                    // Only one list level is matched here. A list of lists of a type under
                    // construction falls through to the recursive branch.
                    newBuilder.AddProperty(property.Name, typeBuildersInUse[property.TypeReference.GetEnumerableContentType().Id], true, AccessType.Read | AccessType.Write);
                }
                else
                {
                    var detail = new TypePropertyDetail(property.Id, property.Name, UpdateCustomTypeReference(property.TypeReference, @new, old, typeReferenceFactory, typeBuildersInUse, processedGeneratedTypes, ref didUpdate), property.Access);
                    var typeProperty = typeReferenceFactory.CreateTypeProperty(detail);
                    newBuilder.AddProperty(typeProperty);
                }
            }
            // The builder is removed once all properties are added; later encounters are served
            // from processedGeneratedTypes.
            typeBuildersInUse.Remove(typeReference.Id);

            processedGeneratedTypes[typeReference.Id] = newBuilder.CreateTypeReference();
            return processedGeneratedTypes[typeReference.Id];
        }

        /// <summary>
        /// The count goes up once per generated list level. Non-generated lists and non-list types
        /// end the search with null.
        /// </summary>
        private static CustomTypeReference.ICustomTypeReference GetEnumerableCustomTypeReference(object item, ref int enumerableCount)
        {
            var itemTypeReference = item as ITypeReference;

            if (itemTypeReference is CustomTypeReference.ICustomTypeReference customTypeReference)
                return customTypeReference;
            
            if (itemTypeReference?.IsGenerated == true && itemTypeReference.IsEnumerable)
            {
                enumerableCount++;
                return GetEnumerableCustomTypeReference(itemTypeReference.GetEnumerableContentType(), ref enumerableCount);
            }

            return null;
        }

        private static void ExtractCustomTypeReferences(ITypeReference typeReference, List<CustomTypeReference.ICustomTypeReference> customTypeReferences, HashSet<string> processedGeneratedTypes)
        {
            if (typeReference is CustomTypeReference.ICustomTypeReference customTypeReference)
            {
                customTypeReferences.Add(customTypeReference);
                return;
            }

            // Only generated types are entered, each Id only once, so a cyclic type graph
            // terminates.
            if (typeReference == null || !typeReference.IsGenerated || processedGeneratedTypes.Contains(typeReference.Id))
                return;
            processedGeneratedTypes.Add(typeReference.Id);

            // A list is searched only through its content type, and any other generated type only
            // through its properties.
            if (typeReference.IsEnumerable)
            {
                ExtractCustomTypeReferences(typeReference.GetEnumerableContentType(), customTypeReferences, processedGeneratedTypes);
            }
            else
            {
                var properties = typeReference.GetProperties();
                foreach (var property in properties)
                {
                    ExtractCustomTypeReferences(property.TypeReference, customTypeReferences, processedGeneratedTypes);
                }
            }
        }
    }
}
