namespace Lanmeno.Beltaro.Persistence.Model
{
    /// <summary>
    /// A reference to a plugin-provided service function.
    /// </summary>
    [System.Serializable]
    internal sealed class ServiceFunction
    {
        public string Id { get; init; }
        public string Name { get; init; }
        public string PluginId { get; init; }
    }
}
