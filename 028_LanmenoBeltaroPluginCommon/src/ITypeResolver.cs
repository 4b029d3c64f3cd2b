namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Implemented by a plugin to map the names of types it used to have to the names they have now,
	/// so that saved designs that name the old types still load.
	/// </summary>
	public interface ITypeResolver
	{
		/// <summary>
		/// Tries to map a saved type name to the current one.
		/// </summary>
		/// <param name="typeName">The type name that was saved.</param>
		/// <param name="resolvedTypeName">Receives the current type name.</param>
		/// <returns>True if the plugin knows the type name.</returns>
		bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName);
	}
}
