/*
 * Serializable function node with Id, Name, Type and Path; its optional ExecutionPaths, each
 * listing more Function nodes, let functions nest into a tree, and the array is omitted from the
 * JSON when null.
 */
using System.Text.Json.Serialization;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class Function
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public string Type { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ExecutionPath[] ExecutionPaths { get; init; }
        public string Path { get; init; }
    }
}
