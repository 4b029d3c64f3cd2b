namespace Lanmeno.IxnoTo.Api.Interfaces
{
	/// <summary>
	/// An object that can indicate whether or not it's busy with a task.
	/// </summary>
	public interface IBusyIndicator
	{
		/// <summary>
		/// Indicates whether or not this object is busy.
		/// </summary>
		bool IsBusy { get; }
	}
}
