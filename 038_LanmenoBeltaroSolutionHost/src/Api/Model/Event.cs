namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
	/// <summary>
	/// Represents a Beltaro event.
	/// </summary>
	public class Event
	{
		/// <summary>
		/// Gets or sets the Id.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the process.
		/// </summary>
		public Process Process { get; set; }
	}
}
