namespace Lanmeno.Beltaro.Persistence.Model
{
    /// <summary>
    /// An event of a plugin, with the functions it runs.
    /// </summary>
    [System.Serializable]
    internal sealed class ServiceEvent
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public string PluginId { get; init; }
        public Function[] Functions { get; init; }
    }
}
