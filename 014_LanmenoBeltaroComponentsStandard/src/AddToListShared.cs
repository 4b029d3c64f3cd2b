using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Components.Standard
{
    /// <summary>
    /// List checks shared by the AddToList provider and designer, so both derive the same types.
    /// </summary>
    internal static class AddToListShared
    {
        /// <summary>
        /// Gets the type of the List value; it is valid when it is an enumerable type.
        /// </summary>
        public static bool IsValidListType(object value, IReferenceContext context, out ITypeReference listType)
        {
            return IsValidListType(context.GetTypeReference(value), out listType);
        }

        /// <summary>
        /// Gets the type of the List value; it is valid when it is an enumerable type.
        /// </summary>
        public static bool IsValidListType(object value, IDesignerContext context, out ITypeReference listType)
        {
            return IsValidListType(context.GetTypeReference(value), out listType);
        }

        /// <summary>
        /// Gets the type of the items of a valid list type.
        /// </summary>
        public static ITypeReference GetElementType(ITypeReference listType)
        {
            return listType.GetEnumerableContentType();
        }

        private static bool IsValidListType(ITypeReference typeReference, out ITypeReference listType)
        {
            listType = typeReference != null && typeReference.IsEnumerable ? typeReference : null;
            return listType != null;
        }
    }
}
