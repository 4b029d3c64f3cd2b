namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// Maps a persisted type name that no longer loads to the name it resolves to now.
    /// </summary>
    public interface ITypeResolver
    {
        bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName);
    }
}
