using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// List checks shared by the ForEach provider and designer, so both derive the same types.
    /// </summary>
    internal static class ForEachShared
    {
        /// <summary>
        /// Gets the type of the List value and of its items. A value that is not a list gives an
        /// object list type and no item type.
        /// </summary>
        public static void GetItemTypes(object value, IReferenceContext context, out ITypeReference listType, out ITypeReference itemType)
        {
            GetItemTypes(context.GetTypeReference(value), out listType, out itemType);
        }

        /// <summary>
        /// Gets the type of the List value and of its items. A value that is not a list gives an
        /// object list type and no item type.
        /// </summary>
        public static void GetItemTypes(object value, IDesignerContext context, out ITypeReference listType, out ITypeReference itemType)
        {
            GetItemTypes(context.GetTypeReference(value), out listType, out itemType);
        }

        /// <summary>
        /// Gets the item type of the List value; it is valid when it is an enumerable type.
        /// </summary>
        public static bool IsValidListType(object value, IDesignerContext context, out ITypeReference itemType)
        {
            return IsValidListType(context.GetTypeReference(value), out itemType);
        }

        private static void GetItemTypes(ITypeReference typeReference, out ITypeReference listType, out ITypeReference itemType)
        {
            listType = IsValidListType(typeReference, out itemType) ? typeReference : TypeReference.Create(typeof(object));
        }

        private static bool IsValidListType(ITypeReference typeReference, out ITypeReference itemType)
        {
            itemType = typeReference != null && typeReference.IsEnumerable ? typeReference.GetEnumerableContentType() : null;
            return itemType != null;
        }
    }
}
