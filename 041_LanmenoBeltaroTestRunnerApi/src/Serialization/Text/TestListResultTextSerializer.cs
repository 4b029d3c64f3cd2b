/*
 * Renders a test list result as a plain-text report. ToText writes the heading, counts and
 * durations, then any test path errors, then walks the test project's folder tree through
 * GetFolderResultText, which hands each fixture result to GetTestFixtureResultText. Every failure
 * message passes through FormatFailureMessage, which strips the solution-name prefix and breaks
 * the line after each colon-space.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

namespace Lanmeno.Beltaro.TestRunner.Api.Serialization.Text
{
    public static class TestListResultTextSerializer
    {
        public static readonly string resultTextHeadingPrefix = "Test run result for solution ";
        public static readonly string startSolutionDurationPrefix = "Solution start duration: ";
        public static readonly string runTestsDurationPrefix = "Test run duration: ";
        public static readonly string secondsSuffix = " seconds";

        private static readonly string colonSpace = ": ";
        /// <summary>
        /// Every ': ' in a failure message is replaced by this, so the text after each colon starts
        /// on a new line.
        /// </summary>
        private static readonly string colonSpacePlusNewline = colonSpace + Environment.NewLine;

        /// <summary>
        /// Builds the human-readable run report: a heading, counts and durations, then any test
        /// path errors, then the test project's failures in run order down its folder tree.
        /// </summary>
        public static string ToText(this TestListResult testListResult)
        {
            string testPathSeperator = ", " + Environment.NewLine;
            // Null or empty TestPaths give no filter clause; e.g. paths A and B append ', ', a
            // newline, 'at test path/s A, ', a newline and 'B' after the solution name.
            string solutionFilterText = testListResult.TestPaths == null || testListResult.TestPaths.Count() == 0 ?
                null : string.Join(testPathSeperator, testListResult.TestPaths);
            string solutionFilter = solutionFilterText == null ? "" : ", " + Environment.NewLine + "at test path/s " + solutionFilterText;
            string startSolutionDurationText = GetDurationText(testListResult.StartSolutionDuration);
            string runTestsDurationText = GetDurationText(testListResult.RunTestsDuration);

            string text = Environment.NewLine + $"{resultTextHeadingPrefix}{testListResult.SolutionName}{solutionFilter}:" +
                Environment.NewLine + $"Total tests: {testListResult.TotalTestCaseCount}. Tests passed: {testListResult.PassedTestCaseCount}." +
                $" Tests failed: {testListResult.FailedTestCaseCount}." + Environment.NewLine +
                $"{startSolutionDurationPrefix}{startSolutionDurationText}. {runTestsDurationPrefix}{runTestsDurationText}.";

            // Each test path error gets its own line under one heading, set off from the durations
            // by a blank line.
            if (testListResult.TestPathErrors.Count() > 0)
            {
                string testPathErrorsText = "Test path errors were found:";
                foreach (var testPathError in testListResult.TestPathErrors)
                {
                    testPathErrorsText += Environment.NewLine + testPathError;
                }
                text += Environment.NewLine + Environment.NewLine + testPathErrorsText;
            }

            // Removed from every failure message so paths there read relative to the solution;
            // e.g. solution Shop yields Shop followed by the path delimiter.
            string qualifiedPathSolutionPrefix = testListResult.SolutionName + QualifiedPath.delimiter;

            // The test project result is null when no tests ran; its own one-time set up and tear
            // down failures are written as the fixture-level failures of its folder tree.
            if (testListResult.TestProjectResult != null)
            {
                text += GetFolderResultText(testListResult.TestProjectResult, qualifiedPathSolutionPrefix);
            }

            return text;
        }

        /// <summary>
        /// Walks the folder tree depth first, writing a folder's own fixture text before its
        /// subfolders in SubFolderResults order. The result starts as null and concatenation treats
        /// null as empty, so a tree without failures returns null, which adds nothing to the
        /// report.
        /// </summary>
        private static string GetFolderResultText(FolderResult folderResult, string qualifiedPathSolutionPrefix)
        {
            string text = null;
            // Only fixture results carry failures to print; other folders just pass the walk down.
            if (folderResult is TestFixtureResult)
            {
                text += GetTestFixtureResultText((TestFixtureResult)folderResult, qualifiedPathSolutionPrefix);
            }
            foreach (var subFolderResult in folderResult.SubFolderResults)
            {
                text += GetFolderResultText(subFolderResult, qualifiedPathSolutionPrefix);
            }
            return text;
        }

        /// <summary>
        /// Writes one block per failure, each after a blank line: the one-time set up failure, then
        /// for each failed test its set up, test and tear down failures in that order, then the
        /// one-time tear down failure. Returns null when there are none.
        /// </summary>
        private static string GetTestFixtureResultText(TestFixtureResult testFixtureResult, string qualifiedPathSolutionPrefix)
        {
            string text = null;

            //Fixture-level failures
            if (testFixtureResult.OneTimeSetUpFailure is { } fixtureSetUpFailure)
            {
                string fixtureSetUpFailureMessage = FormatFailureMessage(fixtureSetUpFailure.Message, qualifiedPathSolutionPrefix);
                string fixtureSetUpFailureText = $"Fixture set up {fixtureSetUpFailure.QualifiedPath} failed:{Environment.NewLine}{fixtureSetUpFailureMessage}";
                text += Environment.NewLine + Environment.NewLine + fixtureSetUpFailureText;
            }

            //Test-level failures (a test that failed for its fixture's set up is told there)
            foreach (var failedTestCase in testFixtureResult.FailedTests)
            {
                // Set up and tear down entries name the failure's own qualified path, while test
                // entries name the test case; failures of any other type are not written.
                foreach (var testSetUpFailure in failedTestCase.Failures.Where(failure => failure.Type == FailureType.SetUp))
                {
                    string testSetUpFailureMessage = FormatFailureMessage(testSetUpFailure.Message, qualifiedPathSolutionPrefix);
                    string testSetUpFailureText = $"Test set up {testSetUpFailure.QualifiedPath} failed:{Environment.NewLine}{testSetUpFailureMessage}";
                    text += Environment.NewLine + Environment.NewLine + testSetUpFailureText;
                }

                foreach (var testFailure in failedTestCase.Failures.Where(failure => failure.Type == FailureType.Test))
                {
                    string failureMessage = FormatFailureMessage(testFailure.Message, qualifiedPathSolutionPrefix);
                    string failureText = $"Test {failedTestCase.QualifiedPath} failed:{Environment.NewLine}{failureMessage}";
                    text += Environment.NewLine + Environment.NewLine + failureText;
                }

                foreach (var testTearDownFailure in failedTestCase.Failures.Where(failure => failure.Type == FailureType.TearDown))
                {
                    string testTearDownFailureMessage = FormatFailureMessage(testTearDownFailure.Message, qualifiedPathSolutionPrefix);
                    string testTearDownFailureText = $"Test tear down {testTearDownFailure.QualifiedPath} failed:{Environment.NewLine}{testTearDownFailureMessage}";
                    text += Environment.NewLine + Environment.NewLine + testTearDownFailureText;
                }
            }

            //Fixture-level failures
            if (testFixtureResult.OneTimeTearDownFailure is { } fixtureTearDownFailure)
            {
                string fixtureTearDownFailureMessage = FormatFailureMessage(fixtureTearDownFailure.Message, qualifiedPathSolutionPrefix);
                string fixtureTearDownFailureText = $"Fixture tear down function {fixtureTearDownFailure.QualifiedPath} failed:{Environment.NewLine}{fixtureTearDownFailureMessage}";
                text += Environment.NewLine + Environment.NewLine + fixtureTearDownFailureText;
            }

            return text;
        }

        /// <summary>
        /// Strips every occurrence of the prefix, not only a leading one, before splitting at
        /// colons; e.g. 'Value: expected 1' becomes 'Value: ', a newline, then 'expected 1'.
        /// </summary>
        private static string FormatFailureMessage(string failureMessage, string testQualifiedPathSolutionPrefix)
        {
            return failureMessage.Replace(testQualifiedPathSolutionPrefix, string.Empty).Replace(colonSpace, colonSpacePlusNewline);
        }

        /// <summary>
        /// TotalSeconds keeps the fraction, so 1500 milliseconds gives '1.5 seconds'; the number is
        /// formatted with the current culture.
        /// </summary>
        private static string GetDurationText(TimeSpan timespan)
        {
            return $"{timespan.TotalSeconds}{secondsSuffix}";
        }
    }
}
