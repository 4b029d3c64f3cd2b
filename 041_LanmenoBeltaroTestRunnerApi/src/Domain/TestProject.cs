using System.Collections.Generic;
using System;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

/// <summary>
/// Represents a Beltaro project that contains tests.
/// </summary>
public class TestProject : TestFixture
{
    /// <summary>
    /// Creates a new instance of <see cref="TestProject"/>.
    /// </summary>
    /// <param name="solution">
    /// The solution in which the test project resides.
    /// </param>
    /// <param name="solutionTestHost">
    /// The host to which the solution was opened.
    /// </param>
    /// <param name="solutionHostFolder">
    /// The folder that represents the project in the host.
    /// </param>
    internal TestProject (Solution solution, SolutionTestHost solutionTestHost, SolutionHost.Model.Folder solutionHostFolder)
        : base(solution, solutionTestHost, solutionHostFolder) { }

    /// <summary>
    /// Run this project's set up project functions, then all of the tests it contains, and lastly its
    /// tear down project functions.
    /// </summary>
    internal TestProjectResult RunTests(IEnumerable<string> testPaths)
    {
        // Projects holding none of the requested tests get a null result rather than an empty one,
        // so callers must check for null.
        if (!HaveTests(testPaths))
            return null;

        // A project is the top of the hierarchy, so it starts with no inherited set-up results and
        // no failed parent one-time set-up.
        var setUpResults = new Dictionary<string, string>();
        return (TestProjectResult)RunTestsAndRaiseEvents(testPaths, setUpResults, null);
    }

    /// <summary>
    /// Called from <see cref="TestFixture.RunTestsAndRaiseEvents(IEnumerable{string}, Dictionary{string,string},
    /// FixtureFunctionsResult)"/> to run tests for this test project.
    /// </summary>
    protected override TestProjectResult RunTests (IEnumerable<string> testPaths,
                                                   Dictionary<string, string> combinedSetUpResults, FixtureFunctionsResult failedParentOneTimeSetup)
    {
        // Track duration.
        var startTime = DateTime.Now;

        // Create result.
        var testProjectResult = new TestProjectResult(QualifiedPath);

        // Run test cases and test fixtures.
        var testFixtureResult = base.RunTests(testPaths, combinedSetUpResults, failedParentOneTimeSetup);
        // A fixture result with no test cases is left out, so the project result holds only
        // fixtures that ran at least one test case.
        if (testFixtureResult is not null && testFixtureResult.TotalTestCaseCount > 0)
        {
            // Add test fixture result to test project result.
            testProjectResult.AddRootTestFixtureResult(testFixtureResult);
        }

        testProjectResult.RunTestsDuration = DateTime.Now.Subtract(startTime);

        // Returned even when no fixture result was added, so it may hold no tests but still
        // carries a duration.
        return testProjectResult;
    }
}
