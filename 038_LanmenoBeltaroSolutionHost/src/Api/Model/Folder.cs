namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
	/// <summary>
	/// Represents a Beltaro folder.
	/// </summary>
	public class Folder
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
	}
}
