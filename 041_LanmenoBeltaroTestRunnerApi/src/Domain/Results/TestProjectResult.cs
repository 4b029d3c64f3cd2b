/*
 * Project-level result that takes on the contents of the solution's root fixture result as its
 * own.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class TestProjectResult : TestFixtureResult
{
    public TestProjectResult(string qualifiedPath) : base(qualifiedPath)
    {
    }

    /// <summary>
    /// Overwrites both one-time failures with the root's values and appends the root's tests and
    /// sub-folders to any already held.
    /// </summary>
    internal void AddRootTestFixtureResult(TestFixtureResult rootTestFixtureResult)
    {
        this.OneTimeSetUpFailure = rootTestFixtureResult.OneTimeSetUpFailure;
        this.OneTimeTearDownFailure = rootTestFixtureResult.OneTimeTearDownFailure;
        this.AddTestResults(rootTestFixtureResult.TestResults);
        this.AddSubFolderResults(rootTestFixtureResult.SubFolderResults);
    }
}
