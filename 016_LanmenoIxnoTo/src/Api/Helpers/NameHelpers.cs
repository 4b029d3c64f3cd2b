using System.Linq;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal static class NameHelpers
    {
        private static readonly Regex nameBaseRegex;

        static NameHelpers()
        {
            // Takes a lazy base before an optional "_digits" suffix, e.g. "Read_12" gives "Read",
            // while "Read_a" stays whole.
            nameBaseRegex = new Regex(@"(?<base>.+?)(_\d+)?$", RegexOptions.Compiled);
        }

        /// <summary>
        /// Make sure function names are unique in the process.
        /// </summary>
        /// <param name="function">Function to rename if it has duplicates</param>
        /// <param name="process">Process containing the function</param>
        public static void FixDuplicateNames(Function function, ProcessBase process)
        {
            // Checks the function and every nested function. Only those sharing a name with a
            // different function (by Id) in the process are renamed.
            var duplicateFunctions = Enumerable.Repeat(function, 1).Concat(function.GetDescendantsOfType<Function>())
                .Where(functionToCheck => process.AllFunctions.Any(f => f.Name == functionToCheck.Name && f.Id != functionToCheck.Id)).ToArray();
            // Suffixes are stripped first, so a clash on "Read_2" is renamed starting from "Read".
            var uniqueNames = NameBuilder.GetUniqueNames<Function>(duplicateFunctions.Select(f => (f.Id, GetNameBase(f.Name))), process, true, true);
            foreach (var f in duplicateFunctions)
                f.Name = uniqueNames[f.Id];
        }

        /// <summary>
        /// Gets a name for the item that is unique within the container.
        /// </summary>
        /// <param name="item">Item to get a unique name for</param>
        /// <param name="container">Container containing the item</param>
        public static string GetUniqueName<T>(T item, ItemContainer container) where T : DomainItem
        {
            return NameBuilder.GetUniqueName<T>(GetNameBase(item.Name), container, false, true);
        }

        private static string GetNameBase(string name)
        {
            var nameMatch = nameBaseRegex.Match(name);
            // An empty name cannot match, because the base needs at least one character.
            if (!nameMatch.Success) return name;
            return nameMatch.Groups["base"].Value;
        }
    }
}
