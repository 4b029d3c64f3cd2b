/*
 * Reports a whole run: the solution name, the paths that were resolved and the path errors, the
 * project result and the two timings. The counts fall back to 0 while TestProjectResult is null,
 * which TestList leaves unset when no tests ran.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class TestListResult
{
    public TestListResult(string solutionName, IEnumerable<string> testPaths, IEnumerable<string> testPathErrors, TimeSpan startSolutionDuration)
    {
        this.SolutionName = solutionName;
        this.TestPaths = testPaths;
        this.TestPathErrors = testPathErrors;
        this.StartSolutionDuration = startSolutionDuration;
    }

    public string SolutionName { get; }

    public IEnumerable<string> TestPaths { get; }

    /// <summary>
    /// Stays null unless the project run produced at least one test case.
    /// </summary>
    public TestProjectResult TestProjectResult { get; internal set; }

    public IEnumerable<string> TestPathErrors { get; }

    public int TotalTestCaseCount => this.TestProjectResult?.TotalTestCaseCount ?? 0;

    public int PassedTestCaseCount => this.TestProjectResult?.PassedTestCaseCount ?? 0;

    public int FailedTestCaseCount => this.TestProjectResult?.FailedTestCaseCount ?? 0;

    public TimeSpan StartSolutionDuration { get; }

    public TimeSpan RunTestsDuration { get; internal set; }
}
