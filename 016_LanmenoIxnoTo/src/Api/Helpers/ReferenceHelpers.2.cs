/*
 * Gives a short display name for a reference: empty for null, the reference name when there is no
 * property path, otherwise the last segment of the path.
 */
using System;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.API.Helpers
{
    static class ReferenceHelpers
    {
        public static string GetDisplayName(this IReference reference)
        {
            if (reference == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(reference.PropertyName))
            {
                return reference.Name;
            }

            // For example, a PropertyName of "Order.Customer.Name" splits into three parts and
            // yields "Name".
            var refPropSplit = reference.PropertyName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            return refPropSplit[refPropSplit.Length - 1];
        }
    }
}
