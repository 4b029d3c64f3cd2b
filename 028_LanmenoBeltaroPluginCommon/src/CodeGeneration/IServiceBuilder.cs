using System;

namespace Lanmeno.Beltaro.Plugin.Common.CodeGeneration
{
	/// <summary>
	/// Builds the body of the method generated for a non-standard service.
	/// </summary>
	public interface IServiceBuilder
	{
		/// <summary>
		/// Adds code to the method body.
		/// </summary>
		/// <param name="code">The C# code to add.</param>
		void AddCode(string code);

		/// <summary>
		/// Adds a reference to the assembly that defines the given type.
		/// </summary>
		/// <param name="type">A type used by the generated code.</param>
		void AddAssemblyReference(Type type);
	}
}
