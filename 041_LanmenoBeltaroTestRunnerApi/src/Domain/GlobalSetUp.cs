using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a global set up, to be executed before a group of fixtures is run.
/// </summary>
public class GlobalSetUp : SetUp
{
    /// <summary>
    /// Internal constructor: only code in this assembly can create a global set up; all arguments
    /// go to the base unchanged.
    /// </summary>
    internal GlobalSetUp(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction)
    : base(solution, solutionTestHost, solutionHostFunction) { }

    /// <inheritdoc/>
    protected override string ServicesFailureMessage
    {
        get
        {
            return "One or more global services failed to start.";
        }
    }
}
