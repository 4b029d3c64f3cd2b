using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a test tear down, to be executed after a test has been run.
/// </summary>
public class TestTearDown : TearDown
{
    /// <summary>
    /// Internal, like the other steps' constructors, so only this assembly creates them; arguments
    /// pass to the base unchanged.
    /// </summary>
    internal TestTearDown(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction)
    : base(solution, solutionTestHost, solutionHostFunction) { }

    /// <inheritdoc/>
    protected override string ServicesFailureMessage
    {
        get
        {
            return "One or more test services failed to stop.";
        }
    }
}
