using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a global tear down, to be executed after a group of fixtures has been run.
/// </summary>
public class GlobalTearDown : TearDown
{
    internal GlobalTearDown(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction)
    : base(solution, solutionTestHost, solutionHostFunction) { }

    /// <inheritdoc/>
    protected override string ServicesFailureMessage
    {
        get
        {
            // Global level and "stop" together keep this message unique among the six steps, so a
            // failure can be traced to one.
            return "One or more global services failed to stop.";
        }
    }
}
