namespace Lanmeno.IxnoTo.UI.Windows.DownloadErrorWindow.Interfaces
{
  /// <summary>
  /// An interface for the factory class, responsible for creating a new instance of DownloadErrorWindow.
  /// </summary>
  public interface IDownloadErrorWindowFactory
  {
    /// <summary>
    /// Create a new instance of DownloadErrorWindow.
    /// </summary>
    /// <param name="viewModel">The viewModel for DownloadErrorWindow.</param>
    public void CreateNewWindow(IDownloadErrorViewModel viewModel);
  }
}
