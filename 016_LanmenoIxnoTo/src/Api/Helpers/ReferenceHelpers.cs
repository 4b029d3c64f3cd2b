/*
 * Gives a reference's display name: the last property-path segment's name, else the reference's
 * own name, and an empty string for a null reference.
 */
using System.Linq;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    public static class ReferenceHelpers
    {
        public static string GetDisplayName(this IReference reference)
        {
            if (reference == null)
                return string.Empty;
            var lastPropertyPathSegment = reference.PropertyPath.LastOrDefault();
            return lastPropertyPathSegment?.Name ?? reference.Name;
        }
    }
}
