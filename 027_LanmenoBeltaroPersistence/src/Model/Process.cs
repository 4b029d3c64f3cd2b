/*
 * Serializable process definition: Id, Name, a SingleInstance flag, a ProcessType, its Function
 * nodes, and optional Parameters and Result type references that are omitted from the JSON when
 * null.
 */
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [System.Serializable]
    internal sealed class Process
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public bool SingleInstance { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ITypeReference Parameters { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ITypeReference Result { get; init; }
        public Function[] Functions { get; init; }
        public ProcessType ProcessType { get; init; }
    }
}
