namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Provides information about the context in which a function or service is updated to its latest version.
	/// </summary>
	public interface IUpdateContext
	{
	}
}
