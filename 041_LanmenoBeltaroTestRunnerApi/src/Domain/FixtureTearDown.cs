using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a fixture tear down, to be executed after a fixture has been run.
/// </summary>
public class FixtureTearDown : TearDown
{
    internal FixtureTearDown(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction)
    : base(solution, solutionTestHost, solutionHostFunction) { }

    /// <inheritdoc/>
    protected override string ServicesFailureMessage
    {
        get
        {
            // Mirrors the fixture set-up text with "stop", so a report shows whether services
            // failed entering or leaving a fixture.
            return "One or more fixture services failed to stop.";
        }
    }
}
