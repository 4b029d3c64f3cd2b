namespace Lanmeno.IxnoTo.UI.Windows.DeployWindow.ViewModels
{
  /// <summary>
  /// The possible display modes for the ConfigurationDetailsPanel of the DeployWindow.
  /// </summary>
  public enum ServerConfigDetailDisplayMode
  {
    /// <summary>
    /// In add mode, the panel does someting different, like create a new item to add.
    /// </summary>
    Add,

    /// <summary>
    /// In edit mode, the panel can be passed an item to be edited.
    /// </summary>
    Edit
  }
}
