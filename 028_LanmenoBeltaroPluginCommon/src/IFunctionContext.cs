namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// The context of a non-standard function while it runs, passed to its generated code.
	/// </summary>
	public interface IFunctionContext
	{
		/// <summary>
		/// Logs a message in the current context.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void Log(string message);
	}
}
