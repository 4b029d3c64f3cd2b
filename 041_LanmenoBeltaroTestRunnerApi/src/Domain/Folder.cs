/*
 * Models a solution folder as a lazily built tree that is used to pick tests and to run them. Each
 * folder reads its id, name and parent id from the host model. It works out its parent, qualified
 * path and sub-folders on first use, and GetSubFolders creates every sub-folder as a TestFixture
 * object. Test paths are resolved by walking the tree by qualified path and are then mapped to the
 * fixtures to run. RunTestsAndRaiseEvents skips folders with nothing to run and otherwise wraps
 * the virtual RunTests between the Started and Completed events, while RunTestsRecursive gathers
 * the sub-folder results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Events;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    /// <summary>
    /// Represents a Beltaro folder inside a solution.
    /// </summary>
    public class Folder : SolutionItem
    {
        /// <summary>
        /// Built on first access by GetParentFolder, which creates a new plain Folder from the host
        /// model instead of reusing an instance from the tree; it is null for a top-level folder.
        /// </summary>
        private readonly Lazy<Folder> parentFolder;

        private readonly Lazy<string> qualifiedPath;

        /// <summary>
        /// Filled on first access by GetSubFolders, so the solution model is only scanned for
        /// folders that are actually walked.
        /// </summary>
        private readonly Lazy<Folder[]> subFolders;

        internal Folder(Solution solution, SolutionTestHost solutionTestHost, SolutionHost.Model.Folder solutionHostFolder) : base(solution, solutionTestHost)
        {
            this.parentFolder = new Lazy<Folder>(GetParentFolder);
            this.qualifiedPath = new Lazy<string>(GetQualifiedPath);
            this.subFolders = new Lazy<Folder[]>(GetSubFolders);

            this.Id = solutionHostFolder.Id;
            this.Name = solutionHostFolder.Name;
            this.ParentFolderId = solutionHostFolder.FolderId;
        }

        /// <summary>
        /// Occurs when the test runner closes the folder (when there are no more tests executed in this folder).
        /// </summary>
        public event EventHandler<FolderCompletedEventArgs> Completed;

        /// <summary>
        /// Occurs when the test runner opens the folder (when tests in this folder are about to be executed).
        /// </summary>
        public event EventHandler<FolderStartedEventArgs> Started;

        /// <summary>
        /// Gets the name of this folder.
        /// </summary>
        public override string Name { get; }

        /// <summary>
        /// Gets the parent folder.
        /// </summary>
        public override Folder ParentFolder => this.parentFolder.Value;

        /// <summary>
        /// Gets the fully qualified path to this folder (fully qualified from the solution).
        /// </summary>
        public override string QualifiedPath => this.qualifiedPath.Value;

        /// <summary>
        /// Gets a list of sub-folders in this folder (not including this folder).
        /// </summary>
        public IEnumerable<Folder> SubFolders => this.subFolders.Value;

        /// <summary>
        /// Gets the number of test cases in this folder, including all sub-folders.
        /// </summary>
        public int TotalTestCaseCount => this.GetTotalTestCaseCount();

        /// <summary>
        /// Gets the id of this folder.
        /// </summary>
        public override string Id { get; }

        /// <summary>
        /// Gets the id of this folder's parent folder.
        /// </summary>
        protected override string ParentFolderId { get; }

        /// <summary>
        /// Depth-first search by exact qualified path: this folder first, then each sub-folder and
        /// its subtree in order. It returns the first match, or null when nothing matches.
        /// </summary>
        internal virtual SolutionItem GetSolutionItem(string qualifiedPath)
        {
            if (string.IsNullOrWhiteSpace(qualifiedPath))
            {
                // A blank path throws instead of returning null, so callers passing through blank
                // entries must filter them first, as GetTestFixtures(string) does.
                throw new Exception("Parameter qualifiedPath is required.");
            }

            if (this.QualifiedPath == qualifiedPath)
            {
                return this;
            }

            foreach (var subFolder in this.SubFolders)
            {
                if (subFolder.QualifiedPath == qualifiedPath)
                {
                    return subFolder;
                }

                var result = subFolder.GetSolutionItem(qualifiedPath);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// A null testPaths means every fixture at and below this folder; otherwise each path is
        /// resolved on its own and the results are joined.
        /// </summary>
        internal IEnumerable<TestFixture> GetTestFixtures(IEnumerable<string> testPaths)
        {
            if (testPaths == null)
            {
                return this.GetTestFixtures();
            }

            var testFixtures = new List<TestFixture>();
            foreach (var testPath in testPaths)
            {
                var testFixturesAtTestPath = this.GetTestFixtures(testPath);
                testFixtures.AddRange(testFixturesAtTestPath);
            }

            // The same fixture can appear more than once. Overlapping paths (a fixture and one of
            // its test cases) both select it, and the project and fixture branches of
            // GetTestFixtures(string) add an item and then add it again through its own
            // GetTestFixtures(). DistinctBy keeps the first occurrence per Id.
            return testFixtures.DistinctBy(testFixture => testFixture.Id);
        }

        /// <summary>
        /// Collects the qualified path of every test case in this folder, if it is a fixture, and
        /// recursively in all sub-folders, parents before children.
        /// </summary>
        internal IEnumerable<string> GetAllTestPathsAtThisLevelAndBelow()
        {
            var testPathsAtThisLevelAndBelow = new List<string>();

            if (this is TestFixture testFixture)
            {
                var testCasesPathsAtThisLevel = testFixture.TestCases.Select(testCase => testCase.QualifiedPath);
                testPathsAtThisLevelAndBelow.AddRange(testCasesPathsAtThisLevel);
            }

            foreach (var subFolder in this.SubFolders)
            {
                var allTestPathsInSubFolder = subFolder.GetAllTestPathsAtThisLevelAndBelow();
                testPathsAtThisLevelAndBelow.AddRange(allTestPathsInSubFolder);
            }

            return testPathsAtThisLevelAndBelow;
        }

        /// <summary>
        /// When tests to run are specified, this only fires Started and Completed events for a folder if there are tests to run in this folder.
        /// </summary>
        protected FolderResult RunTestsAndRaiseEvents(IEnumerable<string> testPaths, Dictionary<string, string> combinedSetUpResults, FixtureFunctionsResult failedParentOneTimeSetupResult)
        {
            // With null testPaths this checks for any fixture in the subtree; otherwise only
            // fixtures reached by those paths count. A folder without tests returns null and
            // raises no events.
            if (!this.HaveTests(testPaths))
            {
                return null;
            }

            this.Started?.Invoke(this, new FolderStartedEventArgs(this.Id));

            // Started fires before the virtual RunTests and Completed fires after it with the
            // result, so handlers see the events nested around the run.
            var result = this.RunTests(testPaths, combinedSetUpResults, failedParentOneTimeSetupResult);

            this.Completed?.Invoke(this, new FolderCompletedEventArgs(this.Id, result));

            return result;
        }

        /// <summary>
        /// Any sub folders of type TestFixture will still fire Started and Completed events.
        /// </summary>
        protected FolderResult RunTestsRecursive(IEnumerable<string> testPaths, Dictionary<string, string> combinedSetUpResults, FixtureFunctionsResult failedParentOneTimeSetupResult)
        {
            var runTestsStartTime = DateTime.Now;

            var result = new FolderResult(this.QualifiedPath);

            foreach (var subFolder in this.SubFolders)
            {
                // 'subFolder' might be a TestFixture, in which case TestFixture.RunTests will be executed as part of this call
                var subFolderResult = subFolder.RunTestsAndRaiseEvents(testPaths, combinedSetUpResults, failedParentOneTimeSetupResult);

                // Null results from skipped folders and results with no test cases are left out of
                // the combined result.
                if (subFolderResult != null && subFolderResult.TotalTestCaseCount > 0)
                {
                    result.AddSubFolderResult(subFolderResult);
                }
            }

            result.RunTestsDuration = DateTime.Now.Subtract(runTestsStartTime);

            return result;
        }

        /// <summary>
        /// A plain folder has no tests of its own, so it returns an empty result; subclasses
        /// override this to run tests.
        /// </summary>
        protected virtual FolderResult RunTests(IEnumerable<string> testPaths, Dictionary<string, string> combinedSetUpResults, FixtureFunctionsResult failedParentOneTimeSetupResult)
        {
            var result = new FolderResult(this.QualifiedPath);

            return result;
        }

        protected virtual int GetTotalTestCaseCount()
        {
            var totalTestCaseCount = this.SubFolders.Sum(subFolder => subFolder.TotalTestCaseCount);

            return totalTestCaseCount;
        }

        protected bool HaveTests(IEnumerable<string> testPaths)
        {
            var haveTestFixturesAtTestPaths = this.GetTestFixtures(testPaths).Any();

            return haveTestFixturesAtTestPaths;
        }

        /// <summary>
        /// Resolves one path to the fixtures it selects; a blank path, or one that matches nothing,
        /// gives an empty list.
        /// </summary>
        private IEnumerable<TestFixture> GetTestFixtures(string testPath)
        {
            var testFixtures = new List<TestFixture>();
            if (string.IsNullOrWhiteSpace(testPath))
            {
                return testFixtures;
            }

            var solutionItem = this.GetSolutionItem(testPath);

            // The order of the checks matters: TestProject is tested before TestFixture, and any
            // fixture before plain Folder, because a more specific type would also match the later
            // patterns.
            if (solutionItem is TestCase testCase)
            {
                testFixtures.Add(testCase.ParentFolder);
            }
            else if (solutionItem is TestProject testProject)
            {
                // A project counts as a fixture itself only when it holds test cases directly; its
                // sub-fixtures are added either way.
                if (testProject.TestCases.Any())
                {
                    testFixtures.Add(testProject);
                }

                var testFixturesInTestTest = testProject.GetTestFixtures();
                testFixtures.AddRange(testFixturesInTestTest);
            }
            else if (solutionItem is TestFixture testFixture)
            {
                testFixtures.Add(testFixture);

                var subTestFixtures = testFixture.GetTestFixtures();
                testFixtures.AddRange(subTestFixtures);
            }
            else if (solutionItem is Folder folder)
            {
                var testFixturesInFolder = folder.GetTestFixtures();
                testFixtures.AddRange(testFixturesInFolder);
            }

            return testFixtures;
        }

        private IEnumerable<TestFixture> GetTestFixtures()
        {
            var testFixtures = new List<TestFixture>();

            // Projects without their own test cases are skipped but still searched; any other
            // fixture is always included.
            if (this is TestProject testProject && testProject.TestCases.Any())
            {
                testFixtures.Add(testProject);
            }
            else if (this is TestFixture testFixture && !(this is TestProject))
            {
                testFixtures.Add(testFixture);
            }

            foreach (var subFolder in this.SubFolders)
            {
                var subTestFixtures = subFolder.GetTestFixtures();
                testFixtures.AddRange(subTestFixtures);
            }

            return testFixtures;
        }

        /// <summary>
        /// Every host folder whose parent id equals this id becomes a TestFixture. It is kept only
        /// if it holds Test processes directly or its own filtered sub-folder list contains a
        /// fixture, so branches without tests are dropped.
        /// </summary>
        private Folder[] GetSubFolders()
        {
            var solutionHostSubFolders = this.Solution.Folders.Where(folder => folder.FolderId == this.Id);

            var subFolders = new List<Folder>();
            foreach (var solutionHostSubFolder in solutionHostSubFolders)
            {
                var folderHasTestCases = this.Solution.Processes.Count(function => function.FolderId == solutionHostSubFolder.Id && function.ProcessType == Lanmeno.Beltaro.Domain.ProcessType.Test) > 0;
                // Building the fixture first lets ContainsTestFixtures read its sub-folders, which
                // runs their own lazy filtering in turn.
                var subFolder = new TestFixture(this.Solution, this.SolutionTestHost, solutionHostSubFolder);
                if (folderHasTestCases || ContainsTestFixtures(subFolder))
                {
                    subFolders.Add(subFolder);
                }
            }

            return subFolders.ToArray();
        }

        private static bool ContainsTestFixtures(Folder folder)
        {
            foreach (var subFolder in folder.SubFolders)
            {
                if (subFolder is TestFixture)
                {
                    return true;
                }

                if (ContainsTestFixtures(subFolder))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
