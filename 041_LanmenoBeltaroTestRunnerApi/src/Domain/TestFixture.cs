/*
 * Represents a test fixture folder that finds its test cases and fixture functions lazily, by
 * filtering the solution's processes on this folder's Id and on process type. RunTests works in a
 * fixed order: the one-time set-ups, then this fixture's filtered test cases, then the sub-folders
 * through the base recursion, then the one-time tear-downs. A failed one-time set-up, whether a
 * parent's or this fixture's own, is handed down to the tests and children. A parent's failure
 * also stops this fixture from running its own one-time functions. Result counts and timing are
 * gathered into a TestFixtureResult.
 */
using Newtonsoft.Json;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

public class TestFixture : Folder
{
    /// <summary>
    /// Each array is built on first access and then reused for the life of the fixture.
    /// </summary>
    private readonly Lazy<TestCase[]> testCases;
    private readonly Lazy<OneTimeSetUp[]> oneTimeSetUps;
    private readonly Lazy<OneTimeTearDown[]> oneTimeTearDowns;
    private readonly Lazy<SetUp[]> setUps;
    private readonly Lazy<TearDown[]> tearDowns;

    internal TestFixture(Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model.Solution solution, SolutionTestHost solutionTestHost, Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model.Folder solutionHostFolder)
        : base(solution, solutionTestHost, solutionHostFolder)
    {
        // Building the test cases reads SetUps and TearDowns, so the first access to TestCases
        // also builds those two arrays.
        this.testCases = new Lazy<TestCase[]>(GetTestCases);
        this.oneTimeSetUps = new Lazy<OneTimeSetUp[]>(GetOneTimeSetUps);
        this.oneTimeTearDowns = new Lazy<OneTimeTearDown[]>(GetOneTimeTearDowns);
        this.setUps = new Lazy<SetUp[]>(GetSetUps);
        this.tearDowns = new Lazy<TearDown[]>(GetTearDowns);
    }

    public IEnumerable<TestCase> TestCases => this.testCases.Value;

    [JsonIgnore()]
    public IEnumerable<OneTimeSetUp> OneTimeSetUps => this.oneTimeSetUps.Value;

    [JsonIgnore()]
    public IEnumerable<OneTimeTearDown> OneTimeTearDowns => this.oneTimeTearDowns.Value;

    [JsonIgnore()]
    public IEnumerable<SetUp> SetUps => this.setUps.Value;

    [JsonIgnore()]
    public IEnumerable<TearDown> TearDowns => this.tearDowns.Value;

    internal override SolutionItem GetSolutionItem(string qualifiedPath)
    {
        // Only test cases directly in this fixture are matched here by exact qualified path; any
        // other path is handed to the base lookup.
        if (string.IsNullOrWhiteSpace(qualifiedPath)) throw new Exception("Parameter qualifiedPath is required.");
        foreach (TestCase testCase in this.TestCases)
        {
            if (testCase.QualifiedPath == qualifiedPath)
            {
                return testCase;
            }
        }
        return base.GetSolutionItem(qualifiedPath);
    }

    protected override TestFixtureResult RunTests(IEnumerable<string> testPaths, Dictionary<string, string> combinedSetUpResults, FixtureFunctionsResult failedParentOneTimeSetupResult)
    {
        var runTestsStartTime = DateTime.Now;
        var testFixtureResult = new TestFixtureResult(this.QualifiedPath);
        FixtureFunctionsResult oneTimeSetupResult = null;
        // One-time functions are skipped when there is no test at this level or below, so empty
        // fixtures cost nothing.
        var anyTests = this.GetAllTestPathsAtThisLevelAndBelow().Any();
        if (failedParentOneTimeSetupResult == null && anyTests)
        {
            // RunFixtureFunctions never returns null, so after this call oneTimeSetupResult is
            // non-null, and its Failure is null on success.
            oneTimeSetupResult = this.RunFixtureFunctions(combinedSetUpResults, this.OneTimeSetUps);
            testFixtureResult.OneTimeSetUpFailure = oneTimeSetupResult.Failure;
        }
        if (this.TestCases.Any())
        {
            foreach (var testCase in this.GetTestCasesToRun(testPaths))
            {
                // A parent's failure takes precedence. Otherwise the test gets this fixture's own
                // set-up result, which is null when the one-time set-ups were skipped.
                var testResult = testCase.Run(combinedSetUpResults, failedParentOneTimeSetupResult ?? oneTimeSetupResult);
                testFixtureResult.AddTestResult(testResult);
            }
        }
        FixtureFunctionsResult fixtureFunctionsResultForChildren = null;
        // Children get a result only when something has failed. A successful own set-up is not
        // passed down, so the children still run their own one-time set-ups.
        if (failedParentOneTimeSetupResult != null)
        {
            fixtureFunctionsResultForChildren = failedParentOneTimeSetupResult;
        }
        else if (oneTimeSetupResult is { Succeeded: false })
        {
            fixtureFunctionsResultForChildren = oneTimeSetupResult;
        }
        var folderResult = this.RunTestsRecursive(testPaths, combinedSetUpResults, fixtureFunctionsResultForChildren);
        // Sub-folder results are merged only when they hold test cases, so branches with nothing
        // selected leave no empty nodes.
        if (folderResult.TotalTestCaseCount > 0)
        {
            testFixtureResult.AddSubFolderResults(folderResult.SubFolderResults);
        }
        // Uses the same condition as the set-up, so the tear-downs run even when this fixture's
        // own one-time set-up failed, but not when a parent's did.
        if (failedParentOneTimeSetupResult == null && anyTests)
        {
            var oneTimeTearDownResult = this.RunFixtureFunctions(combinedSetUpResults, this.OneTimeTearDowns);
            testFixtureResult.OneTimeTearDownFailure = oneTimeTearDownResult.Failure;
        }
        testFixtureResult.RunTestsDuration = DateTime.Now.Subtract(runTestsStartTime);
        return testFixtureResult;
    }

    /// <summary>
    /// Counts every declared test case in this fixture, not just those selected by a path filter,
    /// and adds the base count of the folders below.
    /// </summary>
    protected override int GetTotalTestCaseCount()
    {
        var thisLevelCount = this.TestCases.Count();
        var subFolderCount = base.GetTotalTestCaseCount();
        return thisLevelCount + subFolderCount;
    }

    /// <summary>
    /// Test cases keep the order of Solution.Processes. Set-ups run in ascending name order and
    /// tear-downs in descending order, so set-ups "A","B" run A then B, and tear-downs "A","B" run
    /// B then A.
    /// </summary>
    private TestCase[] GetTestCases()
    {
        return this.Solution.Processes
            .Where(function => function.FolderId == this.Id && function.ProcessType == ProcessType.Test)
            .Select(testCaseFunction => new TestCase(this, this.Solution, this.SolutionTestHost, testCaseFunction, this.SetUps, this.TearDowns))
            .ToArray();
    }

    private OneTimeSetUp[] GetOneTimeSetUps()
    {
        return (this.Solution.Processes
            .Where(function => function.FolderId == this.Id && function.ProcessType == ProcessType.OneTimeSetUp)
            .OrderBy(function => function.Name))
            .Select(oneTimeSetUpFunction => new OneTimeSetUp(this.Solution, this.SolutionTestHost, oneTimeSetUpFunction))
            .ToArray();
    }

    private OneTimeTearDown[] GetOneTimeTearDowns()
    {
        return (this.Solution.Processes
            .Where(function => function.FolderId == this.Id && function.ProcessType == ProcessType.OneTimeTearDown)
            .OrderByDescending(function => function.Name))
            .Select(oneTimeTearDownFunction => new OneTimeTearDown(this.Solution, this.SolutionTestHost, oneTimeTearDownFunction))
            .ToArray();
    }

    private SetUp[] GetSetUps()
    {
        return (this.Solution.Processes
            .Where(function => function.FolderId == this.Id && function.ProcessType == ProcessType.SetUp)
            .OrderBy(function => function.Name))
            .Select(setupFunction => new SetUp(this.Solution, this.SolutionTestHost, setupFunction))
            .ToArray();
    }

    private TearDown[] GetTearDowns()
    {
        return (this.Solution.Processes
            .Where(function => function.FolderId == this.Id && function.ProcessType == ProcessType.TearDown)
            .OrderByDescending(function => function.Name))
            .Select(tearDownFunction => new TearDown(this.Solution, this.SolutionTestHost, tearDownFunction))
            .ToArray();
    }

    /// <summary>
    /// A null or empty filter selects all test cases. Otherwise only paths that start with this
    /// fixture's path and equal a test case's path are kept, and duplicates are dropped by Name,
    /// keeping the first. With path "X", the filter ["X.T1","X.T1","Y.T2"] yields just T1.
    /// </summary>
    private IEnumerable<TestCase> GetTestCasesToRun(IEnumerable<string> testPaths)
    {
        if (testPaths == null || !testPaths.Any())
        {
            return this.TestCases;
        }
        List<TestCase> testCases = new List<TestCase>();
        foreach (var testPath in testPaths)
        {
            if (!string.IsNullOrWhiteSpace(testPath) && testPath.StartsWith(this.QualifiedPath))
            {
                var matchingTestCase = this.TestCases.FirstOrDefault(testCase => testCase.QualifiedPath == testPath);
                if (matchingTestCase != null)
                {
                    testCases.Add(matchingTestCase);
                }
            }
        }
        return testCases.DistinctBy(testCase => testCase.Name);
    }

    /// <summary>
    /// Runs the functions in order and stops at the first one that reports false. An empty list
    /// leaves failure null, so the result succeeds. Otherwise failure holds the out value of the
    /// last function run, which is the failing one when the loop breaks.
    /// </summary>
    private FixtureFunctionsResult RunFixtureFunctions(Dictionary<string, string> combinedSetUpResults, IEnumerable<FixtureFunction> fixtureFunctions)
    {
        Failure failure = null;
        foreach (var fixtureFunction in fixtureFunctions)
        {
            if (!fixtureFunction.Run(combinedSetUpResults, out failure))
            {
                break;
            }
        }
        return new FixtureFunctionsResult(this.QualifiedPath, failure);
    }
}
