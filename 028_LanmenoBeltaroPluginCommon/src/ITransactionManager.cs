namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Groups the edits made through a designer into transactions that can be undone.
	/// </summary>
	public interface ITransactionManager
	{
	}
}
