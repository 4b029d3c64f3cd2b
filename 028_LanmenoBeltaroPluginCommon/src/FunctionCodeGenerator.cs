using System;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Base class for generating the code for a non-standard function in Beltaro.
	/// </summary>
	public abstract class FunctionCodeGenerator
	{
		/// <summary>
		/// Gets the data for the function that is being generated.
		/// </summary>
		public IFunctionData FunctionData { get; }

		/// <summary>
		/// Generates the code for the function.
		/// </summary>
		/// <param name="functionBuilder">The builder used to generate the function code.</param>
		public abstract void GenerateCode(IFunctionBuilder functionBuilder);

		/// <summary>
		/// Constructs a new <see cref="FunctionCodeGenerator"/> for the given function data.
		/// </summary>
		/// <param name="data">The data for the function that is being generated.</param>
		public FunctionCodeGenerator(IFunctionData data)
		{
			// Rejected at construction so GenerateCode can rely on FunctionData being non-null.
			FunctionData = data ?? throw new ArgumentNullException(nameof(data));
		}
	}
}
