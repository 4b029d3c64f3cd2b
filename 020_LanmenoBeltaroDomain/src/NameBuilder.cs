using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Builds names that no other item of a type in a container uses: the name itself when it is
    /// free and allowed without a seed, otherwise the name with the first free "_N" seed.
    /// </summary>
    public static class NameBuilder
    {
        /// <summary>
        /// Gets a name for a new item of type T that is unique among the container's items of that
        /// type, either its direct children or all its descendants.
        /// </summary>
        public static string GetUniqueName<T>(string name, DomainItem container, bool includeDescendants = true, bool allowNameWithoutSeed = true)
            where T : DomainItem
        {
            var usedNames = GetItems<T>(container, includeDescendants).Select(item => item.Name).ToHashSet();
            return GetUniqueName(name, usedNames, allowNameWithoutSeed);
        }

        /// <summary>
        /// Gets unique names for several items of type T at once, keyed by item id. The items'
        /// current names do not count as used, and each name given counts for the items after it.
        /// </summary>
        public static Dictionary<string, string> GetUniqueNames<T>(IEnumerable<(string Id, string Name)> items, DomainItem container, bool includeDescendants = true, bool allowNameWithoutSeed = true)
            where T : DomainItem
        {
            var itemList = items.ToList();
            var ids = itemList.Select(item => item.Id).ToHashSet();
            var usedNames = GetItems<T>(container, includeDescendants).Where(item => !ids.Contains(item.Id)).Select(item => item.Name).ToHashSet();

            var uniqueNames = new Dictionary<string, string>();
            foreach (var (id, name) in itemList)
            {
                var uniqueName = GetUniqueName(name, usedNames, allowNameWithoutSeed);
                usedNames.Add(uniqueName);
                uniqueNames[id] = uniqueName;
            }
            return uniqueNames;
        }

        private static IEnumerable<T> GetItems<T>(DomainItem container, bool includeDescendants) where T : DomainItem
        {
            return includeDescendants ? container.GetDescendantsOfType<T>() : container.GetChildren().OfType<T>();
        }

        private static string GetUniqueName(string name, HashSet<string> usedNames, bool allowNameWithoutSeed)
        {
            if (allowNameWithoutSeed && !usedNames.Contains(name))
                return name;

            var seed = 1;
            while (usedNames.Contains(name + "_" + seed))
                seed++;
            return name + "_" + seed;
        }
    }
}
