/*
 * Immutable event argument types for test fixture and test start and completion notifications,
 * each holding an identifier set once in its constructor; the completion types also carry a result
 * object, a FolderResult for fixtures and a TestResult for single tests.
 */
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using System;

namespace Lanmeno.IxnoTo.Api.TestExplorer
{
    public class TestFixtureStartedEventArgs : EventArgs
    {
        public TestFixtureStartedEventArgs(string fixtureId)
        {
            FixtureId = fixtureId;
        }

        public string FixtureId { get; }
    }

    public class TestFixtureCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The result is stored as given, with no null check, alongside the fixture identifier.
        /// </summary>
        public TestFixtureCompletedEventArgs(string fixtureId, FolderResult result)
        {
            FixtureId = fixtureId;
            Result = result;
        }

        public string FixtureId { get; }
        public FolderResult Result { get; }
    }

    public class TestStartedEventArgs : EventArgs
    {
        public TestStartedEventArgs(string testId)
        {
            TestId = testId;
        }

        public string TestId { get; }
    }

    public class TestCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The result is stored as given, with no null check, alongside the test identifier.
        /// </summary>
        public TestCompletedEventArgs(string testId, TestResult result)
        {
            TestId = testId;
            Result = result;
        }

        public string TestId { get; }
        public TestResult Result { get; }
    }
}
