namespace Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.ViewModel
{
  /// <summary>
  /// Display state of a test in the explorer, combining whether a run is in progress with where its
  /// latest result came from.
  /// </summary>
  public enum State
  {
    // Last result
    NoResult,       // No result yet,                         test not run in this session
    // Test running
    Waiting,        // Running, result received,              waiting for next result
    /// <summary>
    /// Busy differs from Waiting in that no result has arrived yet in the current run.
    /// </summary>
    Busy,           // Running, waiting on result
    // Last result, case 1: currently passed or failed
    CurrentFailed,  // Running, currently failed,             test run in this session
    /// <summary>
    /// The Current values hold results from this session; the Previous values hold results loaded
    /// from an earlier session.
    /// </summary>
    CurrentPassed,  // Running, currently passed,             test run in this session
    // Last result, case 2: previously passed or failed
    PreviousFailed, // Running, currently failed previously,  latest result from previous session
    PreviousPassed  // Running, currently passed previously,  latest result from previous session
  }
}
