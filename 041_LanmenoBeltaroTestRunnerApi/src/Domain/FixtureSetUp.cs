using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a fixture set up, to be executed before a fixture is run.
/// </summary>
public class FixtureSetUp : SetUp
{
    internal FixtureSetUp(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction)
    : base(solution, solutionTestHost, solutionHostFunction) { }

    /// <inheritdoc/>
    protected override string ServicesFailureMessage
    {
        get
        {
            // Names the fixture level and starting, so this message stays distinct from the other
            // five steps' messages.
            return "One or more fixture services failed to start.";
        }
    }
}
