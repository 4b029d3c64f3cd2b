/*
 * Sets up a solution through SolutionTestHost, then runs its tests and reports the outcome.
 * StartSolutionAsync or CompileSolution must be called first: both store the solution and time the
 * call, and RunTests refuses to run without one. RunTests raises Started and then turns the
 * requested paths into concrete test paths and errors. Next it runs the test project, if there is
 * one, and raises Completed with a TestListResult. The test project is found lazily from whichever
 * solution is set when it is first read.
 */
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.ErrorHandling;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;
using Solution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain;

public sealed class TestList : IDisposable
{
    private readonly SolutionTestHost solutionTestHost;
    /// <summary>
    /// Null until StartSolutionAsync or CompileSolution has run; SolutionName and the lazy test
    /// project both dereference it.
    /// </summary>
    private Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model.Solution solution;
    private TimeSpan startSolutionDuration;
    /// <summary>
    /// Cached on first access, so starting or compiling a new solution afterwards still leaves the
    /// first solution's test project in place.
    /// </summary>
    private readonly Lazy<TestProject> testProject;

    public TestList(IApplicationContext applicationContext)
    {
        this.testProject = new Lazy<TestProject>(GetTestProject);
        this.solutionTestHost = new SolutionTestHost(applicationContext);
    }

    public string SolutionName => this.solution.Name;

    public TestProject TestProject => this.testProject.Value;

    public int TotalTestCaseCount => this.GetTotalTestCaseCount();

    public event StartedHandler Started;
    public event CompletedHandler Completed;

    public delegate void StartedHandler(TestList testList);
    public delegate void CompletedHandler(TestList testList, TestListResult result);

    public void Dispose()
    {
        this.solutionTestHost.Dispose();
    }

    public async Task StartSolutionAsync(string solutionDirectory, string settingsFilePath = null, string secretsFilePath = null, LogLevel level = LogLevel.Information, string[] debugPackageArguments = null)
    {
        var startSolutionStartTime = DateTime.Now;
        this.solution = await this.solutionTestHost.StartSolutionAsync(solutionDirectory, settingsFilePath, secretsFilePath, level, debugPackageArguments: debugPackageArguments);
        this.startSolutionDuration = DateTime.Now.Subtract(startSolutionStartTime);
    }

    public void CompileSolution(Solution solution, IEnumerable<BeltaroPackage> packagesInUse, string binFolderPath)
    {
        var startSolutionStartTime = DateTime.Now;
        this.solution = this.solutionTestHost.CompileSolution(solution, packagesInUse, binFolderPath);
        this.startSolutionDuration = DateTime.Now.Subtract(startSolutionStartTime);
    }

    /// <summary>
    /// Started is raised before any work, but an exception thrown while resolving or running means
    /// Completed is never raised.
    /// </summary>
    public TestListResult RunTests(IEnumerable<string> testPaths = null)
    {
        if (this.solution == null) throw new Exception("Solution hasn't been started.");
        this.Started?.Invoke(this);
        var runTestsStartTime = DateTime.Now;
        var resolvedTestPaths = this.ResolveTestPaths(testPaths);
        // The reported paths use an empty array in place of null, while the unreplaced null is
        // passed on below so that every test runs.
        var testPathsToUse = resolvedTestPaths.TestPaths ?? Array.Empty<string>();
        var testListResult = new TestListResult(this.solution.Name, testPathsToUse, resolvedTestPaths.TestPathErrors, this.startSolutionDuration);
        // A filter that resolved to no valid path runs nothing. For example, ["Bad.Path"] gives
        // one error, no paths and a total of 0.
        if (this.TestProject != null && (resolvedTestPaths.TestPaths == null || resolvedTestPaths.TestPaths.Any()))
        {
            var testProjectResult = this.TestProject.RunTests(resolvedTestPaths.TestPaths);
            // A project run with zero test cases is left off the result, so the counts read 0.
            if (testProjectResult != null && testProjectResult.TotalTestCaseCount > 0)
            {
                testListResult.TestProjectResult = testProjectResult;
            }
        }
        testListResult.RunTestsDuration = DateTime.Now.Subtract(runTestsStartTime);
        this.Completed?.Invoke(this, testListResult);
        return testListResult;
    }

    internal static void Log(Exception exception)
    {
        Logger logger = LogManager.Instance.GetCurrentClassLogger();
        logger.Log(exception);
    }

    /// <summary>
    /// Test cases are kept as given, folders are expanded into all test paths beneath them, and
    /// blank paths are counted into a single error. Distinct then removes repeats, so with folder F
    /// holding T1 and T2, the input ["", " ", "F.T1", "F"] gives F.T1 and F.T2 plus "2 empty test
    /// paths were found."
    /// </summary>
    private ResolvedTestPaths ResolveTestPaths(IEnumerable<string> testPaths)
    {
        if (testPaths == null || !testPaths.Any())
        {
            return new ResolvedTestPaths();
        }
        var testPathsToUse = new List<string>();
        var testPathErrors = new List<string>();
        var emptyTestPathCount = 0;
        foreach (var testPath in testPaths)
        {
            if (string.IsNullOrWhiteSpace(testPath))
            {
                emptyTestPathCount++;
                continue;
            }
            var solutionItem = this.GetSolutionItem(testPath);
            // This also covers the case of no test project, where every non-blank path becomes an
            // error.
            if (solutionItem == null)
            {
                var errorMessage = $"Test path {testPath} does not indicate a test function or a folder which contains tests.";
                testPathErrors.Add(errorMessage);
            }
            else if (solutionItem is TestCase)
            {
                testPathsToUse.Add(testPath);
            }
            else if (solutionItem is Folder folder)
            {
                var pathsAtThisLevelAndBelow = folder.GetAllTestPathsAtThisLevelAndBelow();
                testPathsToUse.AddRange(pathsAtThisLevelAndBelow);
            }
            else
            {
                var type = solutionItem.GetType();
                var errorMessage = $"Test path {testPath} indicates an item of type {type.Name}.";
                testPathErrors.Add(errorMessage);
            }
        }
        if (emptyTestPathCount > 0)
        {
            testPathErrors.Add($"{emptyTestPathCount} empty test paths were found.");
        }
        return new ResolvedTestPaths(testPathsToUse.Distinct(), testPathErrors);
    }

    private SolutionItem GetSolutionItem(string testPath)
    {
        return this.TestProject?.GetSolutionItem(testPath);
    }

    private TestProject GetTestProject()
    {
        // Uses the first folder flagged as a test project; returns null when there is none, and
        // RunTests then runs nothing.
        var testProject = this.solution.Folders.FirstOrDefault(x => x.IsTestProject);
        if (testProject == null)
        {
            return null;
        }
        return new TestProject(this.solution, this.solutionTestHost, testProject);
    }

    private int GetTotalTestCaseCount()
    {
        if (this.TestProject != null)
        {
            return this.TestProject.TotalTestCaseCount;
        }
        return 0;
    }
}
