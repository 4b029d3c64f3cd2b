namespace Lanmeno.IxnoTo.UI.Windows.DownloadErrorWindow.Interfaces
{
  using System.Windows.Input;

  /// <summary>
  /// An interface for the viewmodel of DownloadErrorWindow.
  /// </summary>
  public interface IDownloadErrorViewModel
  {
    /// <summary>
    /// Gets the text displayed as the error message in DownloadErrorWindow.
    /// </summary>
    public string DownloadErrorMessage { get; }

    /// <summary>
    /// Gets the command to retry the download again, called from the button on the DownloadErrorWindow.
    /// </summary>
    public ICommand DownloadCommand { get; }

    // Reset the download operation status to make another attempt.
    public void ResetDownloadStatus();
  }
}
