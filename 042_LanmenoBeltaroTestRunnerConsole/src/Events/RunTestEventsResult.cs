using System.Collections.Generic;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

namespace Lanmeno.Beltaro.TestRunner.Console.Events
{
	/// <summary>
	/// The results that the RunTests end events delivered: the test list's result and the result
	/// of each test project, test fixture, folder and test case, in the order the events came.
	/// </summary>
	internal class RunTestEventsResult
	{
		private readonly List<TestProjectResult> testProjectResults = new List<TestProjectResult>();
		private readonly List<TestFixtureResult> testFixtureResults = new List<TestFixtureResult>();
		private readonly List<FolderResult> folderResults = new List<FolderResult>();
		private readonly List<TestResult> testResults = new List<TestResult>();

		public TestListResult TestListResult { get; set; }

		public IEnumerable<TestProjectResult> TestProjectResults => this.testProjectResults;

		public IEnumerable<TestFixtureResult> TestFixtureResults => this.testFixtureResults;

		public IEnumerable<FolderResult> FolderResults => this.folderResults;

		public IEnumerable<TestResult> TestResults => this.testResults;

		internal void AddTestProjectResult(TestProjectResult result)
		{
			lock (this.testProjectResults)
				this.testProjectResults.Add(result);
		}

		internal void AddTestFixtureResult(TestFixtureResult result)
		{
			lock (this.testFixtureResults)
				this.testFixtureResults.Add(result);
		}

		internal void AddFolderResult(FolderResult result)
		{
			lock (this.folderResults)
				this.folderResults.Add(result);
		}

		internal void AddTestResult(TestResult result)
		{
			lock (this.testResults)
				this.testResults.Add(result);
		}
	}
}
