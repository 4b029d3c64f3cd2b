/*
 * Collects finished execution contexts into groups keyed by ExecutionGroup, each holding duration
 * statistics, and hands them out as Execution rows on Flush. ProcessLog runs on the logging path
 * and Flush runs from the store writer; both use one lock on the dictionary. Each finished child
 * also writes its group id and error into its parent context, which the parent reads when it
 * finishes later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Sdk;
using ExecutionContext = Lanmeno.Beltaro.Runtime.Sdk.ExecutionContext;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Common.Sdk.Helpers;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	public class ExecutionLogger
	{
		private readonly object lockObject = new object();
		private readonly Dictionary<ExecutionGroup, ExecutionGroupStatistics> executionGroups = new Dictionary<ExecutionGroup, ExecutionGroupStatistics>();

		public void ProcessLog(ProcessLogType logType, string displayName, Func<object> getData)
		{
			// Only process end entries that carry an ExecutionContext (its Error set when the run
			// failed) are recorded; getData is called only for those.
			if (logType == ProcessLogType.ProcessEnd && getData() is ExecutionContext executionContext)
			{
				ProcessExecutionContext(executionContext);
			}
		}

		public List<Execution> Flush()
		{
			lock (lockObject)
			{
				var executions = executionGroups.Select(p => {
					var (minimumDuration, maximumDuration, averageDuration, count) = p.Value.GetStatistics();
					return new Execution(p.Key.GroupId, p.Key.ParentGroupId, p.Key.GroupStartTime, minimumDuration, maximumDuration, averageDuration, count)
					{
						ServiceId = p.Key.ServiceId,
						ProcessId = p.Key.ProcessId,
						Error = p.Key.Error,
						ErrorChildExecutionId = p.Key.ErrorChildGroupId,
						InputParameters = p.Key.GetInputParameters().ToList()
					};
				}).ToList();
				// Clearing inside the lock means contexts logged after this point start fresh
				// groups for the next flush.
				executionGroups.Clear();
				return executions;
			}
		}

		private void ProcessExecutionContext(ExecutionContext executionContext)
		{
			ExecutionGroupStatistics statistics;
			var duration = executionContext.CurrentDuration;
			lock (lockObject)
			{
				statistics = MergeExecutionContext(executionContext);
				statistics.Add(duration);
			}
			if (executionContext.ParentExecutionContext != null)
			{
				// The parent finishes after its children, so these values are already in place
				// when its own ExecutionGroup compares errors.
				executionContext.ParentExecutionContext.LastChildExecutionContextId = statistics.ExecutionGroup.GroupId;
				executionContext.ParentExecutionContext.LastChildExecutionContextError = statistics.ExecutionGroup.Error;
			}
		}

		private ExecutionGroupStatistics MergeExecutionContext(ExecutionContext executionContext)
		{
			ExecutionGroupStatistics statistics = null;
			lock (lockObject)
			{
				var executionGroup = ExecutionGroup.CreateNewGroupFromContext(executionContext);
				if (!(executionContext.AllowGroupMerge && executionGroups.TryGetValue(executionGroup, out statistics)))
				{
					// When merging is off and an equal key already exists, the group gets a fresh
					// token here, before the Add. This keeps the Add from hitting a duplicate key.
					if (!executionContext.AllowGroupMerge && executionGroups.ContainsKey(executionGroup))
					{
						executionGroup.ForceNewGroup();
					}
					// A new group's ParentGroupId is the parent's own context id. The parent must
					// therefore open a new group under that id rather than merge into an older
					// one.
					if (executionContext.ParentExecutionContext != null)
					{
						executionContext.ParentExecutionContext.AllowGroupMerge = false;
					}
					statistics = new ExecutionGroupStatistics(executionGroup);
					executionGroups.Add(executionGroup, statistics);
				}
			}
			return statistics;
		}
	}
}
