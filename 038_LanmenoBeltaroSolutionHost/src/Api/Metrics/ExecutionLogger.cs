using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;
using Lanmeno.Beltaro.Common.SDK.Metrics;

namespace Lanmeno.Beltaro.SolutionHost.API.Metrics
{
    /// <summary>
    /// Log execution metrics in memory until they are flushed
    /// </summary>
    public class ExecutionLogger
    {
        /// <summary>
        /// Stamped on every flushed Execution as its SolutionId; taken from the solution name once,
        /// at construction.
        /// </summary>
        private string solutionId;

        // Execution groups for recording metrics
        private Dictionary<ExecutionGroup, ExecutionGroupStatistics> executionGroups = new Dictionary<ExecutionGroup, ExecutionGroupStatistics>();

        /// <summary>
        /// Initialize ExecutionLogger
        /// </summary>
        /// <param name="solution"></param>
        public ExecutionLogger(RemoteSolution solution)
        {
            solutionId = solution.Name;
        }

        /// <summary>
        /// The method call for logging process execution
        /// </summary>
        /// <param name="logType">Log type</param>
        /// <param name="id">Id of the process file</param>
        /// <param name="getData">Function to get the data to be logged</param>
        public void ProcessLog(ProcessLogType logType, string id, Func<object> getData = null)
        {
            // Every other log type is ignored. For ExecutionMetric, getData must be supplied and
            // must return an ExecutionContext, or the call or the cast throws.
            if (logType == ProcessLogType.ExecutionMetric)
                ProcessExecutionContext((ExecutionContext)getData());
        }

        /// <summary>
        /// Process execution context sent by process in order to determine execution metrics
        /// </summary>
        /// <param name="executionContext">Execution Context which holds the metadata with regards to the process execution</param>
        private void ProcessExecutionContext(ExecutionContext executionContext)
        {
            // Add the execution reports to in-memory sets
            var duration = executionContext.CurrentDuration;
            // The merge and the Add on the returned statistics both run under the same lock.
            ExecutionGroupStatistics executionReport;
            lock (executionGroups)
            {
                executionReport = MergeExecutionContext(executionContext);
                executionReport.Add(duration);
            }

            // If the parent execution group is defned, mark that as executed by this child
            if (executionContext.ParentExecutionContext != null)
            {
                // The parent learns which group this child landed in and that group's error, so
                // the parent's own group can be keyed with that child outcome.
                executionContext.ParentExecutionContext.LastChildExecutionContextId = executionReport.ExecutionGroup.GroupId;
                executionContext.ParentExecutionContext.LastChildExecutionContextError = executionReport.ExecutionGroup.Error;
            }
        }

        /// <summary>
        /// Merge group in execution context with the current set of groups.
        /// </summary>
        /// <param name="executionContext">Execution Context which holds the metadata with regards to the process execution</param>
        private ExecutionGroupStatistics MergeExecutionContext(ExecutionContext executionContext)
        {
            // Stays null when TryGetValue misses; it is then replaced by the new statistics object
            // created below.
            ExecutionGroupStatistics executionReport = null;

            // ProcessLog and Flush can run on different threads, so every access to the dictionary
            // holds this lock.
            lock (executionGroups)
            {
                // Create new execution group
                var executionGroup = ExecutionGroup.CreateNewGroupFromContext(executionContext);

                // If the group is not to be merged, create a new group
                // or if the group already exists, join that existing group (otherwise, create a new group)
                if (!executionContext.AllowGroupMerge || !executionGroups.TryGetValue(executionGroup, out executionReport))
                {
                    // If the executionGroup already exists, call the ForceNewGroup method to
                    // tweak the recorded time of the existing group so that the statistics are not overriden
                    //  * existingGroup will record stats with key recorded time of 12:10
                    //  + new incoming merge not allowed group which is the same as the existing group recorded at again 12:10
                    //  * new incoming execution gets recorded with key 12:10 and overrides the stats (which is a problem)
                    if (!executionContext.AllowGroupMerge && executionGroups.ContainsKey(executionGroup))
                    {
                        // Without this, Add below would throw on the duplicate key, because the
                        // dictionary already holds an equal group.
                        executionGroup.ForceNewGroup();
                    }

                    // Mark the parent execution context as not allowed to be merged
                    // so that further execution contexts can not be merged with this parent one
                    if(executionContext.ParentExecutionContext != null)
                        executionContext.ParentExecutionContext.AllowGroupMerge = false;

                    // Reached when merging is off or no equal group exists; the new group starts
                    // with no durations until the caller adds one.
                    executionReport = new ExecutionGroupStatistics(executionGroup);
                    executionGroups.Add(executionGroup, executionReport);
                }
            }

            return executionReport;
        }

        /// <summary>
        /// Flush all records in memory (executionGroups) and return that as a list
        /// </summary>
        public List<Execution> Flush()
        {
            // Reading and clearing happen under one lock, so a duration added between the two
            // steps cannot be lost.
            lock (executionGroups)
            {
                // Convert all existing events in the execution group to statistical executions
                var executions = executionGroups.Select(p =>
                    new Execution()
                    {
                        ExecutionId = p.Key.GroupId,
                        ParentExecutionId = p.Key.ParentGroupId,
                        SolutionId = solutionId,
                        ServiceId = p.Key.ServiceId,
                        ProcessId = p.Key.ProcessId,
                        StartDateTime = p.Key.GroupStartTime,
                        MinimumDuration = (int)p.Value.Durations.Min().TotalMilliseconds,
                        MaximumDuration = (int)p.Value.Durations.Max().TotalMilliseconds,
                        AverageDuration = (int)p.Value.Durations.Select(d => d.TotalMilliseconds).Average(),
                        Count = p.Value.Durations.Count(),
                        Error = p.Key.Error,
                        ErrorChildExecutionId = p.Key.ErrorChildGroupId,
                        InputParameters = p.Key.GetInputParameters().ToList()
                    }).ToList();

                // Clearing resets the window, so each flush reports only what was logged since the
                // previous flush.
                executionGroups.Clear();

                return executions;
            }
        }
    }
}
