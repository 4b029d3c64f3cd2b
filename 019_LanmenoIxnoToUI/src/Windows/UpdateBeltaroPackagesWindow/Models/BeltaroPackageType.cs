namespace Lanmeno.IxnoTo.UI.Windows.UpdateBeltaroPackagesWindow.Models
{
  /// <summary>
  /// Enumeration of Beltaro package types.
  /// </summary>
  public enum BeltaroPackageType
  {
    /// <summary>
    /// Plugin.
    /// </summary>
    Plugin,

    /// <summary>
    /// Solution dependency.
    /// </summary>
    SolutionDependency
  }
}
