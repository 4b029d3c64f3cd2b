/*
 * Serializable solution header: application and solution versions, Items strings, and Plugins and
 * Dependencies lists that, unlike the other members, stay settable after construction.
 */
namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class Solution
    {
        public string ApplicationVersion { get; init; }
        public int SolutionVersion { get; init; }
        public PackageDependency[] Plugins { get; set; }
        public PackageDependency[] Dependencies { get; set; }
        public string[] Items { get; init; }
    }
}
