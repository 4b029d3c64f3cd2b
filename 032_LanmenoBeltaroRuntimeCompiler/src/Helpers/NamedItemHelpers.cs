/*
 * Builds a key from an item's name and its hash code, joined by an underscore.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.Compiler.Helpers {
    static class NamedItemHelpers {
        public static string HashKey(this DomainItem namedItem) {
           return $"{namedItem.Name}_{namedItem.GetHashCode()}";
        }
    }
}
