/*
 * Extends a folder result with the test results that belong directly to this fixture and with the
 * failures of its one-time set-up and tear-down. Each count is this fixture's own matching tests
 * plus the sub-folder sums from the base class. PassedTests and FailedTests are deferred queries,
 * so they are filtered again each time they are enumerated.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class TestFixtureResult : FolderResult
{
    private readonly List<TestResult> testResults = new List<TestResult>();

    public TestFixtureResult(string qualifiedPath) : base(qualifiedPath)
    {
    }

    public Failure OneTimeSetUpFailure { get; internal set; }

    public Failure OneTimeTearDownFailure { get; internal set; }

    public IEnumerable<TestResult> TestResults => this.testResults;

    public IEnumerable<TestResult> PassedTests => this.GetPassedTests();

    public IEnumerable<TestResult> FailedTests => this.GetFailedTests();

    internal void AddTestResult(TestResult testResult)
    {
        this.testResults.Add(testResult);
    }

    internal void AddTestResults(IEnumerable<TestResult> testResults)
    {
        this.testResults.AddRange(testResults);
    }

    /// <summary>
    /// Every stored result counts toward the total, whatever its outcome, but only Passed and
    /// Failed outcomes count toward the other two. For example, three results (two Passed and one
    /// NotYetRun) give a total of 3, passed 2 and failed 0.
    /// </summary>
    protected override int GetTotalTestCaseCount()
    {
        return this.TestResults.Count() + base.GetTotalTestCaseCount();
    }

    protected override int GetPassedTestCaseCount()
    {
        return this.PassedTests.Count() + base.GetPassedTestCaseCount();
    }

    protected override int GetFailedTestCaseCount()
    {
        return this.FailedTests.Count() + base.GetFailedTestCaseCount();
    }

    private IEnumerable<TestResult> GetPassedTests()
    {
        return this.TestResults.Where(testResult => testResult.Outcome == TestOutcome.Passed);
    }

    private IEnumerable<TestResult> GetFailedTests()
    {
        return this.TestResults.Where(testResult => testResult.Outcome == TestOutcome.Failed);
    }
}
