using System.Collections.Generic;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Holds all data required to recreate a non-standard function in Beltaro.
	/// </summary>
	public interface IFunctionData
	{
		/// <summary>
		/// Gets the function's properties, keyed on property ID.
		/// </summary>
		IReadOnlyDictionary<string, IPropertyData> Properties { get; }

		/// <summary>
		/// Gets the function's execution paths, keyed on execution path key.
		/// </summary>
		IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths { get; }

		/// <summary>
		/// Gets the output type of the function.
		/// </summary>
		ITypeReference Output { get; }

		/// <summary>
		/// Gets the version of the function that was used when this data was saved.
		/// </summary>
		string Version { get; }
	}
}
