/*
 * Checks that two sequences hold equal elements in the same order by stepping one enumerator over
 * the second while the first is iterated.
 */
using System.Collections.Generic;
using System;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool ElementsAreEqual<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            using (var enumerator = second.GetEnumerator())
            {
                foreach (var item in first)
                {
                    if (!enumerator.MoveNext() || !item.Equals(enumerator.Current))
                    {
                        return false;
                    }
                }

                // An element left over in the second sequence means it is longer, so the two
                // differ.
                return !enumerator.MoveNext();
            }
        }
    }
}
