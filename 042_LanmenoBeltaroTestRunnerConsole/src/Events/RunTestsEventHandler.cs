using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanmeno.Beltaro.TestRunner.Api.Domain;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Events;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

namespace Lanmeno.Beltaro.TestRunner.Console.Events
{
	/// <summary>
	/// Handles events for the Automation Tester API's "RunTests" methods.
	/// </summary>
	internal class RunTestsEventHandler : IDisposable
	{
		/// <summary>
		/// The maximum number of milliseconds to wait for event handlers to complete.
		/// </summary>
		static readonly int eventHandlerWaitTimeoutMilliseconds = 30000;

		/// <summary>
		/// The TestList for which events are being logged.
		/// </summary>
		TestList testList;

		/// <summary>
		/// The SolutionName property of the TestList sent to the RunTestsStarts event handler.
		/// </summary>
		string startEventSolutionName;

		/// <summary>
		/// The SolutionName property of the TestList sent to the RunTestsEnds event handler.
		/// </summary>
		string endEventSolutionName;

		/// <summary>
		/// The total number of event handler invocations expected.
		/// </summary>
		int expectedEventHandlerCount;

		/// <summary>
		/// The result of this instance's execution of tests.
		/// </summary>
		RunTestEventsResult runTestEventsResult = new RunTestEventsResult();

		/// <summary>
		/// The qualified path of items for which the RunTestsStarts event handler was invoked.
		/// </summary>
		HashSet<string> startEventQualifiedPaths = new HashSet<string>();

		/// <summary>
		/// The qualified path of items for which the RunTestsEnds event handler was invoked.
		/// </summary>
		HashSet<string> endEventQualifiedPaths = new HashSet<string>();

		/// <summary>
		/// Errors encountered when invoking event handlers.
		/// </summary>
		List<Exception> eventHandlerErrors = new List<Exception>();

		/// <summary>
		/// The number of times event handler subscribed to by this class has been invoked.
		/// </summary>
		Integer eventHandlerCount = new Integer(0);

		/// <summary>
		/// Monitors the invocation of event handlers.
		/// </summary>
		ManualResetEvent eventHandlerMonitor = new ManualResetEvent(false);

		/// <summary>
		/// Initializes a new instance of the <see cref="Lanmeno.Beltaro.TestRunner.Console.Events.RunTestsEventHandler"/> class.
		/// </summary>
		/// <remarks>This runs the tests in the test list.</remarks>
		/// <param name='testList'>The TestList object for which to monitor RunTests events.</param>
		/// <param name="testPaths">The paths of the tests to run.</param>
		internal RunTestsEventHandler(TestList testList, IEnumerable<string> testPaths)
		{
			// Handlers must be attached before RunTests is called, or the events raised during the
			// run would be missed and the wait would time out.
			this.testList = testList;
			this.SubscribeToEvents();

			// Events may arrive on other threads while this call runs, which is why the counters,
			// path sets and error list are locked in the handlers.
			TestListResult testListResult = this.testList.RunTests(testPaths);

			// The expected count comes from the returned result, so it is only known after the
			// run; events may already have been counted by then.
			this.SetExpectedEventHandlerCount(testListResult);
			// Waiting comes before any check so that the start and end state read below is
			// complete; a timeout throws before the checks run.
			this.WaitForAllEventHandlers();
			this.CheckStartEventResults();
			// Handler errors are reported after the path checks, so a missing start event is
			// raised in preference to collected handler errors.
			this.CheckForEventHandlerErrors();
		}

		/// <summary>
		/// Gets the result of executing the <see cref="Lanmeno.Beltaro.TestRunner.Api.Domain.TestList"/> which was provided in the constructor.
		/// </summary>
		internal RunTestEventsResult RunTestEventsResult
		{
			get { return this.runTestEventsResult; }
		}

		/// <summary>
		/// Releases all resource used by this instance.
		/// </summary>
		public void Dispose()
		{
			// Handlers are removed before the monitor is disposed so a late event cannot signal a
			// disposed wait handle.
			this.UnsubscribeFromEvents();
			this.eventHandlerMonitor.Dispose();
		}

		#region Event subscription

		/// <summary>
		/// Subscribes to events exposed by the <see cref="Lanmeno.Beltaro.TestRunner.Api.Domain.TestList"/> and the <see cref="Lanmeno.Beltaro.TestRunner.Api.Domain.SolutionItem"/> objects underneath it,
		/// which are run as tests.
		/// </summary>
		void SubscribeToEvents()
		{
			this.testList.Started += this.RunTestsStarts;
			this.testList.Completed += this.RunTestsEnds;

			if (this.testList.TestProject != null)
			{
				this.SubscribeToEvents(this.testList.TestProject);
			}
		}

		/// <summary>
		/// Subscribes to events exposed by objects containing <see cref="Lanmeno.Beltaro.TestRunner.Api.Domain.SolutionItem"/> objects.
		/// </summary>
		/// <param name="folder">Folder.</param>
		void SubscribeToEvents(Folder folder)
		{
			// TestProject is tested first and TestFixture second; the final branch is reached only
			// when both casts fail.
			TestProject testProject = folder as TestProject;
			if (testProject != null)
			{
				testProject.Started += this.FolderStarts;
				testProject.Completed += this.FolderEnds;
				// A TestProject's test cases are subscribed through the TestFixture overload, so
				// TestProject is treated as a kind of TestFixture here.
				this.SubscribeToTestCaseEvents(testProject);
			}
			else
			{
				TestFixture testFixture = folder as TestFixture;
				if (testFixture != null)
				{
					testFixture.Started += this.FolderStarts;
					testFixture.Completed += this.FolderEnds;
					this.SubscribeToTestCaseEvents(testFixture);
				}
				else
				{
					folder.Started += this.FolderStarts;
					folder.Completed += this.FolderEnds;
				}
			}

			// Recursion covers every depth of nesting; every item reached here gets one start and
			// one end handler, matching the counting below.
			foreach (Folder subFolder in folder.SubFolders)
			{
				this.SubscribeToEvents(subFolder);
			}
		}

		/// <summary>
		/// Subscribes to TestCase events exposed by the TestFixture.
		/// </summary>
		/// <param name="testFixture">TestFixture.</param>
		void SubscribeToTestCaseEvents(TestFixture testFixture)
		{
			foreach (TestCase testCase in testFixture.TestCases)
			{
				testCase.Started += this.RunTestStarts;
				testCase.Completed += this.RunTestEnds;
			}
		}

		/// <summary>
		/// Sets a value indicating how many instances of events will be raised for a test list that returns the specified result.
		/// </summary>
		/// <param name="testListResult">Test list result.</param>
		void SetExpectedEventHandlerCount(TestListResult testListResult)
		{
			// The test list itself always raises one start and one end event.
			int eventCountForTestList = 1;
			int eventCountForTestProjects = testListResult.TestProjectResult == null ? 0 : 1;
			int eventCountForTestFixtures = GetResultItemCount(testListResult, typeof(TestFixtureResult));
			int eventCountForFolders = GetResultItemCount(testListResult, typeof(FolderResult));
			int eventCountForTestCases = testListResult.TotalTestCaseCount;

			// We expect 2 event handler invocations per item: one start event and one end event.
			this.expectedEventHandlerCount = (eventCountForTestList + eventCountForTestProjects + eventCountForTestFixtures + eventCountForFolders + eventCountForTestCases) * 2;
		}

		/// <summary>
		/// Gets the number of results of the specified type in the specified TestListResult.
		/// </summary>
		/// <param name='testListResult'>Test list result.</param>
		/// <param name='resultItemType'>Type of result item for which to return count.</param>
		static int GetResultItemCount(TestListResult testListResult, Type resultItemType)
		{
			int count = 0;
			if (testListResult.TestProjectResult != null)
			{
				count += GetResultItemCount(testListResult.TestProjectResult, resultItemType);
			}
			return count;
		}

		/// <summary>
		/// Gets the number of results of the specified type in the specified FolderResult.
		/// </summary>
		/// <param name='folderResult'>Folder result.</param>
		/// <param name='resultItemType'>Type of result item for which to return count.</param>
		static int GetResultItemCount(FolderResult folderResult, Type resultItemType)
		{
			int count = 0;

			// The exact runtime type is compared, so a subclass result does not count as its base
			// type.
			if (folderResult.GetType() == resultItemType)
			{
				count += 1;
			}

			TestFixtureResult testFixtureResult = folderResult as TestFixtureResult;
			// Test results are counted only when TestResult is asked for; they are not folder
			// results themselves.
			if (testFixtureResult != null && resultItemType == typeof(TestResult))
			{
				count += testFixtureResult.TestResults.Count();
			}

			foreach (FolderResult subFolder in folderResult.SubFolderResults)
			{
				count += GetResultItemCount(subFolder, resultItemType);
			}

			return count;
		}

		/// <summary>
		/// Waits for all event handlers to be triggered
		/// </summary>
		void WaitForAllEventHandlers()
		{
			// The count is checked under the lock because every event may already have fired
			// before the expected count was set, and then no signal would follow.
			lock (this.eventHandlerCount)
			{
				if (this.eventHandlerCount.Value >= this.expectedEventHandlerCount)
				{
					return;
				}
			}

			// The monitor is only set when the count reaches the expected value; if events are
			// fewer than expected this waits the full 30 seconds and throws.
			if (!this.eventHandlerMonitor.WaitOne(eventHandlerWaitTimeoutMilliseconds))
			{
				throw new Exception("All test events did not complete within the specified time-out.");
			}
		}

		/// <summary>
		/// Signal that an event was handled.
		/// </summary>
		void SignalEventHandlerMonitor()
		{
			lock (this.eventHandlerCount)
			{
				this.eventHandlerCount.Value++;
				// While the expected count is still zero the run has not returned yet, so no
				// signal is sent; the early check in WaitForAllEventHandlers covers that case.
				if (this.expectedEventHandlerCount == 0 || this.eventHandlerCount.Value < this.expectedEventHandlerCount)
					return;
			}

			// Set is called outside the lock; a manual reset event stays signalled, so a later
			// wait still returns.
			if (!this.eventHandlerMonitor.Set())
			{
				throw new Exception("Failed to signal the test event handler monitor.");
			}
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Called when the tests in a folder are starting; a folder event names the folder as its
		/// sender, which goes on to the handler for its kind.
		/// </summary>
		void FolderStarts(object sender, FolderStartedEventArgs e)
		{
			switch (sender)
			{
				case TestProject testProject:
					this.RunTestsStarts(testProject);
					break;
				case TestFixture testFixture:
					this.RunTestsStarts(testFixture);
					break;
				default:
					this.RunTestsStarts((Folder)sender);
					break;
			}
		}

		/// <summary>
		/// Called when the tests in a folder are complete, with the result of its kind.
		/// </summary>
		void FolderEnds(object sender, FolderCompletedEventArgs e)
		{
			switch (sender)
			{
				case TestProject testProject:
					this.RunTestsEnds(testProject, (TestProjectResult)e.FolderResult);
					break;
				case TestFixture testFixture:
					this.RunTestsEnds(testFixture, (TestFixtureResult)e.FolderResult);
					break;
				default:
					this.RunTestsEnds((Folder)sender, e.FolderResult);
					break;
			}
		}

		/// <summary>
		/// Called when the tests in the TestList are starting.
		/// </summary>
		/// <param name='startEventTestList'>Start event test list.</param>
		void RunTestsStarts(TestList startEventTestList)
		{
			try
			{
				this.startEventSolutionName = startEventTestList.SolutionName;
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				// Signalling in finally makes every invocation count, even a failing one, so an
				// error cannot leave the wait hanging.
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in the TestList are complete.
		/// </summary>
		/// <param name='endEventTestList'>End event test list.</param>
		/// <param name='result'>Result of running tests.</param>
		void RunTestsEnds(TestList endEventTestList, TestListResult result)
		{
			try
			{
				// A mismatch is recorded as a handler error and the result is not stored.
				if (result.SolutionName != endEventTestList.SolutionName)
				{
					throw new Exception("The result qualified path does not match the TestList qualified path.");
				}

				this.endEventSolutionName = endEventTestList.SolutionName;
				this.runTestEventsResult.TestListResult = result;
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in a TestProject are starting to be run.
		/// </summary>
		/// <param name='testProject'>TestProject.</param>
		void RunTestsStarts(TestProject testProject)
		{
			try
			{
				lock (this.startEventQualifiedPaths)
				{
					// A HashSet keeps one entry per qualified path, so a repeated start for the
					// same path is counted by the monitor but not here.
					this.startEventQualifiedPaths.Add(testProject.QualifiedPath);
				}
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in a TestProject are complete.
		/// </summary>
		/// <param name='testProject'>TestProject.</param>
		/// <param name='result'>Result of running tests.</param>
		void RunTestsEnds(TestProject testProject, TestProjectResult result)
		{
			try
			{
				if (result.QualifiedPath != testProject.QualifiedPath)
				{
					throw new Exception("The result qualified path does not match the TestProject qualified path.");
				}

				lock (this.endEventQualifiedPaths)
				{
					this.endEventQualifiedPaths.Add(testProject.QualifiedPath);
				}
				this.runTestEventsResult.AddTestProjectResult(result);
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in a TestFixture are starting to be run.
		/// </summary>
		/// <param name='testFixture'>TestFixture.</param>
		void RunTestsStarts(TestFixture testFixture)
		{
			try
			{
				lock (this.startEventQualifiedPaths)
				{
					this.startEventQualifiedPaths.Add(testFixture.QualifiedPath);
				}
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in a TestFixture are complete.
		/// </summary>
		/// <param name='testFixture'>TestFixture.</param>
		/// <param name='result'>Result of running tests.</param>
		void RunTestsEnds(TestFixture testFixture, TestFixtureResult result)
		{
			try
			{
				if (result.QualifiedPath != testFixture.QualifiedPath)
				{
					throw new Exception("The result qualified path does not match the TestFixture qualified path.");
				}

				lock (this.endEventQualifiedPaths)
				{
					this.endEventQualifiedPaths.Add(testFixture.QualifiedPath);
				}
				this.runTestEventsResult.AddTestFixtureResult(result);
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in a Folder are starting to be run.
		/// </summary>
		/// <param name='folder'>Folder.</param>
		void RunTestsStarts(Folder folder)
		{
			try
			{
				lock (this.startEventQualifiedPaths)
				{
					this.startEventQualifiedPaths.Add(folder.QualifiedPath);
				}
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when the tests in a Folder are complete.
		/// </summary>
		/// <param name='folder'>Folder.</param>
		/// <param name='result'>Result of running tests.</param>
		void RunTestsEnds(Folder folder, FolderResult result)
		{
			try
			{
				if (result.QualifiedPath != folder.QualifiedPath)
				{
					throw new Exception("The result qualified path does not match the Folder qualified path.");
				}

				lock (this.endEventQualifiedPaths)
				{
					this.endEventQualifiedPaths.Add(folder.QualifiedPath);
				}
				this.runTestEventsResult.AddFolderResult(result);
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when a test case is starting to be run.
		/// </summary>
		/// <param name='testCase'>TestCase.</param>
		void RunTestStarts(TestCase testCase)
		{
			try
			{
				lock (this.startEventQualifiedPaths)
				{
					this.startEventQualifiedPaths.Add(testCase.QualifiedPath);
				}
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Called when a test case is complete.
		/// </summary>
		/// <param name='testCase'>TestCase.</param>
		/// <param name='result'>Result of running the test case.</param>
		void RunTestEnds(TestCase testCase, TestResult result)
		{
			try
			{
				if (result.QualifiedPath != testCase.QualifiedPath)
				{
					throw new Exception("The result qualified path does not match the TestCase qualified path.");
				}

				lock (this.endEventQualifiedPaths)
				{
					this.endEventQualifiedPaths.Add(testCase.QualifiedPath);
				}
				this.runTestEventsResult.AddTestResult(result);
			}
			catch (Exception ex)
			{
				lock (this.eventHandlerErrors)
				{
					this.eventHandlerErrors.Add(ex);
				}
			}
			finally
			{
				this.SignalEventHandlerMonitor();
			}
		}

		/// <summary>
		/// Checks the results of the RunTestsStarts event handlers, raising an exception if any problems are found.
		/// </summary>
		void CheckStartEventResults()
		{
			// Both names stay null if neither list event arrived, which passes this check.
			if (this.startEventSolutionName != this.endEventSolutionName)
			{
				throw new Exception(string.Format("The {0} event was not detected for test list {1}.", "RunTestsStarts", this.endEventSolutionName));
			}

			// Every ended item must have started; the count comparison after the loop then catches
			// starts that never ended.
			foreach (string endEventQualifiedPath in this.endEventQualifiedPaths)
			{
				if (!this.startEventQualifiedPaths.Contains(endEventQualifiedPath))
				{
					throw new Exception("The start event was not detected for " + endEventQualifiedPath + ".");
				}
			}

			if (this.startEventQualifiedPaths.Count != this.endEventQualifiedPaths.Count)
			{
				throw new Exception(string.Format("Expected {0} start event qualified paths, but found {1}.", this.endEventQualifiedPaths.Count, this.startEventQualifiedPaths.Count));
			}
		}

		/// <summary>
		/// Checks the eventHandlerErrors property for exceptions, raising an exception with any such exceptions as inner exceptions.
		/// </summary>
		void CheckForEventHandlerErrors()
		{
			if (this.eventHandlerErrors.Count > 0)
			{
				// All collected handler errors are raised together as inner exceptions.
				throw new AggregateException(this.eventHandlerErrors);
			}
		}

		/// <summary>
		/// Unsubscribes from events.
		/// </summary>
		void UnsubscribeFromEvents()
		{
			this.testList.Started -= this.RunTestsStarts;
			this.testList.Completed -= this.RunTestsEnds;

			if (this.testList.TestProject != null)
			{
				this.UnsubscribeFromEvents(this.testList.TestProject);
			}
		}

		/// <summary>
		/// Unsubscribes from events.
		/// </summary>
		/// <param name='folder'>Folder.</param>
		void UnsubscribeFromEvents(Folder folder)
		{
			TestProject testProject = folder as TestProject;
			if (testProject != null)
			{
				testProject.Started -= this.FolderStarts;
				testProject.Completed -= this.FolderEnds;
				this.UnsubscribeFromTestCaseEvents(testProject);
			}
			else
			{
				TestFixture testFixture = folder as TestFixture;
				if (testFixture != null)
				{
					testFixture.Started -= this.FolderStarts;
					testFixture.Completed -= this.FolderEnds;
					this.UnsubscribeFromTestCaseEvents(testFixture);
				}
				else
				{
					folder.Started -= this.FolderStarts;
					folder.Completed -= this.FolderEnds;
				}
			}

			foreach (Folder subFolder in folder.SubFolders)
			{
				this.UnsubscribeFromEvents(subFolder);
			}
		}

		/// <summary>
		/// Unsubscribes from TestCase events exposed by the TestFixture.
		/// </summary>
		/// <param name='testFixture'>TestFixture.</param>
		void UnsubscribeFromTestCaseEvents(TestFixture testFixture)
		{
			foreach (TestCase testCase in testFixture.TestCases)
			{
				testCase.Started -= this.RunTestStarts;
				testCase.Completed -= this.RunTestEnds;
			}
		}

		#endregion
	}
}
