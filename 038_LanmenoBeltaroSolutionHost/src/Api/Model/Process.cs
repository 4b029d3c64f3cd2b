namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
	/// <summary>
	/// Represents a Beltaro process.
	/// </summary>
	public class Process
	{
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets the folder Id.
		/// </summary>
		public string FolderId { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the web qualified path.
		/// </summary>
		public string WebQualifiedPath { get; set; }

		/// <summary>
		/// Gets or sets the input parameters.
		/// </summary>
		public Parameter[] InputParameters { get; set; }

		/// <summary>
		/// Gets or sets the output parameters.
		/// </summary>
		public Parameter[] OutputParameters { get; set; }
	}
}
