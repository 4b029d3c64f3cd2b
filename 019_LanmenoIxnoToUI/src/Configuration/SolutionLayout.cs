/*
 * Remembers which solution-tree items were expanded, per solution file path, in one JSON file. The
 * file maps each path to a set of item ids. Nothing is cached: every save and every load rereads
 * the whole file, and every save rewrites all of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Lanmeno.Beltaro.Installation;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.UI.Configuration
{
    /// <summary>
    /// Remembers, per solution file, which nodes of the solution tree were expanded.
    /// </summary>
    internal sealed class SolutionLayout
    {
        private const string LayoutFileName = "SolutionLayouts.json";

        private readonly string filePath;

        public SolutionLayout(IApplicationContext context)
        {
            filePath = Path.Combine(context.Data.UserDataPath, LayoutFileName);
        }

        public void SaveExpandedIds(string solutionFilePath, Solution solution)
        {
            var layouts = Read();
            // Replaces any earlier entry for the same path, with paths matched ignoring case.
            layouts[solutionFilePath] = solution.GetExpandedItems();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, JsonSerializer.Serialize(layouts));
        }

        public bool TryLoadExpandedIds(string solutionFilePath, out HashSet<string> expandedIds)
        {
            return Read().TryGetValue(solutionFilePath, out expandedIds);
        }

        private Dictionary<string, HashSet<string>> Read()
        {
            // Paths are compared as Windows compares them, ignoring case.
            var layouts = File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, HashSet<string>>>(File.ReadAllText(filePath)) : [];
            // The deserialized dictionary compares keys exactly, so it is copied into one that
            // ignores case before lookups and updates.
            return new Dictionary<string, HashSet<string>>(layouts, StringComparer.OrdinalIgnoreCase);
        }
    }
}
