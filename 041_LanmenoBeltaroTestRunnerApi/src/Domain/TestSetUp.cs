using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a test set up, to be executed before a test is run.
/// </summary>
public class TestSetUp : SetUp
{
    internal TestSetUp(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction)
    : base(solution, solutionTestHost, solutionHostFunction) { }

    /// <inheritdoc/>
    protected override string ServicesFailureMessage
    {
        get
        {
            // Refers to test services, the narrowest level, so a start failure points at a single
            // test's set up.
            return "One or more test services failed to start.";
        }
    }
}
