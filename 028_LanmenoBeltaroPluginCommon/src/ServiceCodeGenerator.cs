using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Base class for generating the code for a non-standard service in Beltaro.
	/// </summary>
	public abstract class ServiceCodeGenerator
	{
		/// <summary>
		/// Generates the code for the service.
		/// </summary>
		/// <param name="serviceBuilder">The builder used to generate the function code.</param>
		public abstract void GenerateCode(IServiceBuilder serviceBuilder);
	}
}
