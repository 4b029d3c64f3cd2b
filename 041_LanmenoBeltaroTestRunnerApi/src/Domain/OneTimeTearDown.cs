using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents the OneTimeTearDown function for a given fixture.
/// </summary>
public class OneTimeTearDown : FixtureFunction
{
    /// <inheritdoc />
    internal OneTimeTearDown(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction) : base(solution, solutionTestHost, solutionHostFunction)
    {
    }

    /// <inheritdoc />
    protected override FailureType FailureType => FailureType.OneTimeTearDown;
}
