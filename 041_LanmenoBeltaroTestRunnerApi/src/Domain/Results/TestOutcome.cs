namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

/// <summary>
/// Specifies the outcome of a test.
/// </summary>
public enum TestOutcome
{
    /// <summary>
    /// Test has not been run yet.
    /// </summary>
    NotYetRun,

    /// <summary>
    /// Test failed.
    /// </summary>
    Failed,

    /// <summary>
    /// Test passed.
    /// </summary>
    Passed
}
