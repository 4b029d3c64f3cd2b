using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Utilities
{
    /// <summary>
    /// Contains extension methods that find and update properties in a property dictionary keyed on property ID.
    /// Each update returns a new dictionary and leaves the given one as it was.
    /// </summary>
    internal static class IPropertyDataUpdateExtensions
    {
        internal static bool TryFindPropertyById(this IReadOnlyDictionary<string, IPropertyData> data, string id, out IPropertyData property)
        {
            property = data.FindPropertyById(id);
            return property != null;
        }

        internal static bool TryFindPropertyByName(this IReadOnlyDictionary<string, IPropertyData> data, string name, out IPropertyData property)
        {
            property = data.FindPropertyByName(name);
            return property != null;
        }

        internal static IPropertyData FindPropertyById(this IReadOnlyDictionary<string, IPropertyData> data, string id)
        {
            id.Validate(nameof(id));
            // Matching is on each value's Id, not on the dictionary key.
            return data.Values.SingleOrDefault(p => p.Id == id);
        }

        internal static IPropertyData FindPropertyByName(this IReadOnlyDictionary<string, IPropertyData> data, string name)
        {
            name.Validate(nameof(name));
            return data.Values.SingleOrDefault(p => p.Name == name);
        }

        internal static IReadOnlyDictionary<string, IPropertyData> AddProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData property)
        {
            property.Validate(nameof(property));
            if (data.FindPropertyById(property.Id) != null)
                throw new Exception($"Property with id [{property.Id}] already exists.");
            return data.Values.Concat(new[] { property }).ToDictionary(p => p.Id, p => p);
        }

        internal static IReadOnlyDictionary<string, IPropertyData> RemoveProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData property)
        {
            property.Validate(nameof(property));
            if (!data.TryFindPropertyById(property.Id, out var oldProperty))
                throw new Exception($"Property with id [{property.Id}] does not exist.");
            return data.Values.Where(p => p != oldProperty).ToDictionary(p => p.Id, p => p);
        }

        internal static IReadOnlyDictionary<string, IPropertyData> ReplaceProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData oldProperty, IPropertyData newProperty)
        {
            // Removal comes first, because the new property often reuses the old Id.
            return data.RemoveProperty(oldProperty).AddProperty(newProperty);
        }

        internal static IReadOnlyDictionary<string, IPropertyData> UpdateProperty(this IReadOnlyDictionary<string, IPropertyData> data, IPropertyData property, string id, string name, ITypeReference typeReference, object value, bool isVisible, ValueUseOption valueUsage)
        {
            property.Validate(nameof(property));
            id.Validate(nameof(id));
            name.Validate(nameof(name));
            // The value is given to the constructor as the default, so a saved expression is kept
            // even on a property whose value usage is StaticOnly.
            var newProperty = new Property(id, name, typeReference, valueUsage, value) { IsVisible = isVisible };
            return data.ReplaceProperty(property, newProperty);
        }

        internal static IReadOnlyDictionary<string, IPropertyData> RenameProperty(this IReadOnlyDictionary<string, IPropertyData> data, string oldName, string newName)
        {
            newName.Validate(nameof(newName));
            if (!data.TryFindPropertyByName(oldName, out var property))
                return data;
            return data.UpdateProperty(property, property.Id, newName, property.TypeReference, property.Value, property.IsVisible, property.ValueUsage);
        }
    }
}
