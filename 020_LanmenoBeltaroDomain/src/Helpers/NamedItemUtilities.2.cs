using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal static class CustomTypeHelpers
    {
        /// <summary>
        /// Only checks whether data can become a custom type; no name or naming callback is needed.
        /// </summary>
        public static bool CanCreateFromData(string data, out string error) =>
            DataTypeToCustomType.Create(null, data, null).CanCreateFromData(out error);

        /// <summary>
        /// Data may produce several types; the callback is passed through to supply unique names.
        /// </summary>
        public static CustomType[] CreateFromData(string desiredName, string data, Func<string, bool, string> getUniqueName) =>
            DataTypeToCustomType.Create(desiredName, data, getUniqueName).CreateFromData();
    }

    /// <summary>
    /// Represents single type
    /// </summary>
    abstract class ItemType
    {
        /// <summary>
        /// Checks if 2 types are equal
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <param name="propertyTypeMappings">A map of custom type property ids to custom type ids</param>
        /// <param name="types">A collection of item types that have been compared so far and matched</param>
        /// <returns>True if 2 types are equal, otherwise false</returns>
        public abstract bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false);
    }

    /// <summary>
    /// Represents simple type eg bool, string and etc.
    /// </summary>
    class SimpleType : ItemType
    {
        public SimpleType(Type type) { Type = type; }
        public Type Type { get; }

        /// <summary>
        /// Checks if 2 types are equal
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <param name="propertyTypeMappings">A map of custom type property ids to custom type ids</param>
        /// <param name="types">A collection of item types that have been compared so far and matched</param>
        /// <returns>True if 2 types are equal, otherwise false</returns>
        public override bool IsEqual(ItemType obj, Dictionary<int, int> propertyTypeMappings, Dictionary<int, ItemType> types, bool fullEqual = false) =>
            (obj as SimpleType)?.Type == Type;
    }
}
