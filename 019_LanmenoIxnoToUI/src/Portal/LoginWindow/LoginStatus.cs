namespace Lanmeno.IxnoTo.UI.Portal.LoginWindow
{
  /// <summary>
  /// Login status values that can be set by the login view model
  /// and that determine what happens with the login window.
  /// </summary>
  public enum LoginStatus
  {
    /// <summary>
    /// The login has not been completed.
    /// </summary>
    LoginNotCompleted,

    /// <summary>
    /// The login has been completed successfully. Show the download recommended version window.
    /// </summary>
    LoginSuccessful,

    /// <summary>
    /// The login has been completed unsuccessfully. Don't show the download recommended version window.
    /// </summary>
    LoginFailed
  };
}
