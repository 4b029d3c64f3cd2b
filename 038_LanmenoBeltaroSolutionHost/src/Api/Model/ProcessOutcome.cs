/*
 * Holds a process run's success flag, result text and failure details; compares by value.
 */
namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
    public sealed record ProcessOutcome
    (
        bool DidSucceed,
        string Result,
        FailureInfo FailureInfo
    );
}
