/*
 * Fixture function that TestCase runs before its test; its only addition is tagging any failure it
 * produces as a set-up failure.
 */
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    public class SetUp : FixtureFunction
    {
        internal SetUp(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction) : base(solution, solutionTestHost, solutionHostFunction)
        {
        }

        protected override FailureType FailureType => FailureType.SetUp;
    }
}
