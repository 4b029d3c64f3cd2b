using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.IxnoTo.Api.TestExplorer;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.TestRunner.Api.Domain;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Events;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Folder = Lanmeno.Beltaro.TestRunner.Api.Domain.Folder;

namespace Lanmeno.IxnoTo.Api.TestExplorer
{
    /// <summary>
    /// Manages the execution of Beltaro tests, including compiling the Solution and running the TestRunner.
    /// </summary>
    public sealed class TestRunnerManager
    {
        private readonly IApplicationContext context;
        private readonly Func<IEnumerable<BeltaroPackage>> getPackagesInUse;

        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Occurs when a test fixture starts executing.
        /// </summary>
        public event EventHandler<TestFixtureStartedEventArgs> FixtureStarted;

        /// <summary>
        /// Occurs when a test fixture completes executing.
        /// </summary>
        public event EventHandler<TestFixtureCompletedEventArgs> FixtureCompleted;

        /// <summary>
        /// Occurs when a test case starts executing.
        /// </summary>
        public event EventHandler<TestStartedEventArgs> TestStarted;

        /// <summary>
        /// Occurs when a test case completes executing.
        /// </summary>
        public event EventHandler<TestCompletedEventArgs> TestCompleted;

        /// <summary>
        /// Initialises a new <see cref="TestRunnerManager"/> instance.
        /// </summary>
        /// <param name="context">The application context.</param>
        /// <param name="getPackagesInUse">A function to retrieve the packages in use by the solution.</param>
        public TestRunnerManager(IApplicationContext context, Func<IEnumerable<BeltaroPackage>> getPackagesInUse)
        {
            this.context = context;
            this.getPackagesInUse = getPackagesInUse;
        }

        /// <summary>
        /// Runs the tests in the specified Solution, based on the specified selected item.
        /// </summary>
        /// <param name="solution">The solution being tested.</param>
        /// <param name="selectedItemQualifiedPath">The qualified path of the currently selected solution item.</param>
        public async Task RunTestsAsync(Solution solution, string selectedItemQualifiedPath)
        {
            cancellationTokenSource = new CancellationTokenSource();

            // The folder name depends only on the solution name, so every run of the same solution
            // compiles into the same folder.
            string binFolderPath = Path.Combine(Path.GetTempPath(), "DesignerTestRun_" + solution.Name);

            try
            {
                await Task.Run(() =>
                {
                    using (var testList = new TestList(context))
                    {
                        testList.CompileSolution(solution, getPackagesInUse(), binFolderPath);

                        // Handlers must be attached after compiling, which creates the test
                        // project, and before RunTests, or early events are missed.
                        SetupEventHandlers(testList.TestProject);

                        // A null selection runs every test. Otherwise only tests under the
                        // selected item run, with its path converted to the display form using "."
                        // as the separator.
                        string[] qualifiedPath = selectedItemQualifiedPath == null ? null :
                            new[] { NamedItemUtilities.GetDisplayQualifiedPath(selectedItemQualifiedPath, ".") };

                        testList.RunTests(qualifiedPath);
                    }
                }, cancellationTokenSource.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
                // Cancelled by user
            }
            finally
            {
                // Runs on success, cancellation or failure, so the compiled output is always
                // removed. Exceptions other than cancellation still reach the caller.
                cancellationTokenSource.Dispose();
                if (Directory.Exists(binFolderPath))
                    Directory.Delete(binFolderPath, true);
            }
        }

        /// <summary>
        /// Stops the execution of the tests.
        /// </summary>
        public void StopTests()
        {
            var source = cancellationTokenSource;
            if (source == null)
                return;
            try
            {
                source.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The run has already finished, so there is nothing to stop.
            }
        }

        /// <summary>
        /// Walks the whole folder tree. Every folder raises fixture events, not only TestFixture
        /// instances, while test events come only from the cases of a TestFixture.
        /// </summary>
        private void SetupEventHandlers(Folder folder)
        {
            folder.Started += TestFixture_Started;
            folder.Completed += TestFixture_Completed;
            if (folder is TestFixture testFixture)
            {
                foreach (var testCase in testFixture.TestCases)
                {
                    testCase.Started += Test_Started;
                    testCase.Completed += Test_Completed;
                }
            }
            foreach (var subFolder in folder.SubFolders)
            {
                SetupEventHandlers(subFolder);
            }
        }

        #region Event handlers

        private void TestFixture_Started(object sender, FolderStartedEventArgs e)
        {
            FixtureStarted?.Invoke(this, new TestFixtureStartedEventArgs(e.Id));
        }

        private void TestFixture_Completed(object sender, FolderCompletedEventArgs e)
        {
            FixtureCompleted?.Invoke(this, new TestFixtureCompletedEventArgs(e.Id, e.FolderResult));
        }

        private void Test_Started(TestCase testCase)
        {
            TestStarted?.Invoke(this, new TestStartedEventArgs(testCase.Id));
            // Throwing here is how a stop request reaches a running test list. The token given to
            // Task.Run only stops the task before it starts, so a stop is noticed only when a test
            // starts or completes.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
        }

        private void Test_Completed(TestCase testCase, TestResult result)
        {
            TestCompleted?.Invoke(this, new TestCompletedEventArgs(testCase.Id, result));
            // Same check after each test completes, so a stop can also take effect between tests.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
        }

        #endregion Event handlers
    }
}
