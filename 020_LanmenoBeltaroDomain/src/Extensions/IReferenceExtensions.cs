/*
 * Reduces references to one per full name, drops system variable references unless asked to keep
 * them, and sorts the result by full name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    internal static class IReferenceExtensions
    {
        public static IEnumerable<IReference> GetUniqueOrdered(this IEnumerable<IReference> references, bool includeSystemVariableReferences = false)
        {
            // Null or empty input gives an empty sequence, never null.
            if (references == null || !references.Any())
            {
                return Enumerable.Empty<IReference>();
            }

            // Grouping keeps the first reference seen for each FullName, so among duplicates the
            // earliest in input order wins; the whole result stays lazy and is re-evaluated on
            // each enumeration.
            var referencesWithoutDuplicates = references.GroupBy(reference => reference.FullName).Select(referencesNameGroups => referencesNameGroups.First());
            if (!includeSystemVariableReferences)
            {
                referencesWithoutDuplicates = referencesWithoutDuplicates.Where(r => !(r is SystemVariableReference));
            }

            return referencesWithoutDuplicates.OrderBy(r => r.FullName);
        }
    }
}
