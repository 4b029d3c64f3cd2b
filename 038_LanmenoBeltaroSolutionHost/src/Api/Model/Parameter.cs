namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
	/// <summary>
	/// Represents a Beltaro process parameter.
	/// </summary>
	public class Parameter
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the type name.
		/// </summary>
		public string TypeName { get; set; }

		/// <summary>
		/// Gets or sets whether this parameter refers to a complex type.
		/// </summary>
		public bool IsComplex { get; set; }

		/// <summary>
		/// Gets or sets whether this parameter refers to a collection type.
		/// </summary>
		public bool IsCollection { get; set; }
	}
}
