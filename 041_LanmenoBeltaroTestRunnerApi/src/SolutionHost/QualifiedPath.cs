namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

/// <summary>
/// Shared separator for the parts of a qualified component path.
/// </summary>
public static class QualifiedPath
{
  /// <summary>
  /// The delimiter between components.
  /// </summary>
  public static readonly string delimiter = ".";
}
