/*
 * Serializable execution path with Id, PluginId and Name, holding Function nodes that may
 * themselves nest further execution paths.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class ExecutionPath
    {
        public string Id { get; init; }
        public string PluginId { get; init; }
        public string Name { get; init; }
        public Function[] Functions { get; init; }
    }
}
