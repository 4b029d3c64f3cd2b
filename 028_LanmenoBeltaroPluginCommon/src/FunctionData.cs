using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Holds all data required to recreate a non-standard function in Beltaro.
	/// </summary>
	public class FunctionData : IFunctionData
	{
		private List<IPropertyData> properties = new List<IPropertyData>();
		/// <summary>
		/// Gets the property data for this function.
		/// </summary>
		public List<IPropertyData> Properties
		{
			get
			{
				return properties;
			}
		}
		/// <summary>
		/// A new dictionary is built on every read; two properties with the same Id make
		/// ToDictionary throw, and a null Id throws as well.
		/// </summary>
		IReadOnlyDictionary<string, IPropertyData> IFunctionData.Properties =>
			new ReadOnlyDictionary<string, IPropertyData>(properties.ToDictionary(x => x.Id));

		private List<IExecutionPathData> executionPaths = new List<IExecutionPathData>();
		/// <summary>
		/// Gets the execution path data for this function.
		/// </summary>
		public List<IExecutionPathData> ExecutionPaths
		{
			get
			{
				return executionPaths;
			}
		}
		/// <summary>
		/// Built anew on each read; duplicate or null Keys among the paths throw here, not when
		/// they are added to the list.
		/// </summary>
		IReadOnlyDictionary<string, IExecutionPathData> IFunctionData.ExecutionPaths =>
			new ReadOnlyDictionary<string, IExecutionPathData>(executionPaths.ToDictionary(x => x.Key));

		/// <summary>
		/// Gets or sets the output type for the function.
		/// </summary>
		public ITypeReference Output { get; set; }

		/// <summary>
		/// Gets or sets the version of the function that was used when this data was saved.
		/// </summary>
		public string Version { get; set; }
	}
}
