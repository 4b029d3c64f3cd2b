namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// A running instance of a non-standard service, created by its generated code.
	/// </summary>
	public interface IService
	{
		/// <summary>
		/// Gets a value indicating whether the service has been started.
		/// </summary>
		bool Started { get; }

		/// <summary>
		/// Starts the service.
		/// </summary>
		/// <param name="context">The context in which the service runs.</param>
		void Start(IServiceContext context);

		/// <summary>
		/// Stops the service.
		/// </summary>
		void Stop();
	}
}
