using System;

namespace Lanmeno.Beltaro.Plugin.Common.CodeGeneration
{
	/// <summary>
	/// Builds the body of the method generated for a non-standard function.
	/// </summary>
	public interface IFunctionBuilder
	{
		/// <summary>
		/// Gets the name of the parameter that receives the function context.
		/// </summary>
		string ContextParamName { get; }

		/// <summary>
		/// Gets the name of the out parameter that receives the execution path results.
		/// </summary>
		string ExecutionPathOutParamName { get; }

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

		/// <summary>
		/// Gets the name of the parameter or variable that holds the given property or execution path in the generated code.
		/// </summary>
		/// <param name="name">The name of the property or execution path.</param>
		string GetParamName(string name);

		/// <summary>
		/// Gets the name to use in the generated code for the given type.
		/// </summary>
		/// <param name="typeReference">The type whose name is wanted.</param>
		string GetTypeName(ITypeReference typeReference);
	}
}
