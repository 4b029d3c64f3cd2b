using System.Collections.Generic;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// The context of a non-standard service while it runs.
	/// </summary>
	public interface IServiceContext
	{
		/// <summary>
		/// Gets the parameters of the service.
		/// </summary>
		IDictionary<string, object> Parameters { get; }

		/// <summary>
		/// Returns whether the parameters contain the parameter specified.
		/// </summary>
		/// <param name="parameterName">The name of the parameter.</param>
		bool HasParameter(string parameterName);

		/// <summary>
		/// Returns the value of the parameter specified.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="parameterName">The name of the parameter.</param>
		T GetParameterValue<T>(string parameterName);

		/// <summary>
		/// Logs a message in the current context.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void Log(string message);
	}
}
