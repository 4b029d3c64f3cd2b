/*
 * Fixture function that TestCase runs after its test whether or not set-up or test passed; it only
 * sets the failure type to TearDown.
 */
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    public class TearDown : FixtureFunction
    {
        internal TearDown(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction) : base(solution, solutionTestHost, solutionHostFunction)
        {
        }

        protected override FailureType FailureType => FailureType.TearDown;
    }
}
