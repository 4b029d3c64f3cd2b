using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Common.SDK.Metrics;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.SolutionHost.API.Metrics
{
    internal class ExecutionGroup
    {
        private long groupStartTimeSeconds;
        private object inputParametersObject;

        /// <summary>
        /// Create instance from Execution Context
        /// </summary>
        /// <param name="executionContext">Execution context</param>
        public static ExecutionGroup CreateNewGroupFromContext(ExecutionContext executionContext)
        {
            return new ExecutionGroup(executionContext);
        }

        private string forceNewGroupToken = string.Empty;

        /// <summary>
        /// Instantiate this object to identify the group that the execution context belongs to
        /// </summary>
        /// <param name="executionContext">Execution context</param>
        private ExecutionGroup(ExecutionContext executionContext)
        {
            // Assign properties from context
            this.GroupId = executionContext.ExecutionContextId;
            // A root context has no parent, so its ParentGroupId is null.
            this.ParentGroupId = executionContext.ParentExecutionContext == null ? null : executionContext.ParentExecutionContext.ExecutionContextId;
            this.ProcessId = executionContext.ProcessId;
            this.ServiceId = executionContext.ServiceId;
            this.Error = executionContext.Error;
            // The failing child is linked only when the child's error matches this one by inner
            // stack trace, meaning the error came up from that child.
            if (executionContext.Error != null && AreEqual(executionContext.Error, executionContext.LastChildExecutionContextError))
            {
                this.ErrorChildGroupId = executionContext.LastChildExecutionContextId;
            }

            // Group start time is seconds and not ticks, to prevent partial second duplicate groups in the database
            groupStartTimeSeconds = executionContext.StartTime.Ticks / TimeSpan.TicksPerSecond;

            // For faulted contexts, cache the input parameter object so that the historian can detect it (which will create a copy for the query table).
            // Last parameter value seems usually to get serialized before it can be retrieved, so must be stored for the future.
            this.inputParametersObject = executionContext.Error == null ? null : executionContext.InputParameters;

            // We need to establish the full context string from the root to here
            var stack = new Stack<string>();
            var currentExecutionContext = executionContext;
            while (currentExecutionContext != null)
            {
                stack.Push(currentExecutionContext.ProcessId);
                currentExecutionContext = currentExecutionContext.ParentExecutionContext;
            }
            // The stack reverses the child-to-root walk, so a process P called from R gives "R.P".
            Context = string.Join(".", stack);
        }

        /// <summary>
        /// Unique ID (for writing to database)
        /// </summary>
        public string GroupId { get; private set; }

        /// <summary>
        /// Unique ID of parent (for writing to database)
        /// </summary>
        public string ParentGroupId { get; private set; }

        /// <summary>
        /// Process ID (read-only)
        /// </summary>
        public string ProcessId { get; private set; }

        /// <summary>
        /// Service ID (read-only) (for writing to database)
        /// </summary>
        public string ServiceId { get; private set; }

        /// <summary>
        /// Context string (i.e. process with parent processes) (read-only)
        /// </summary>
        public string Context { get; private set; }

        /// <summary>
        /// Start time (read-only)
        /// </summary>
        public DateTime GroupStartTime { get { return new DateTime(groupStartTimeSeconds * TimeSpan.TicksPerSecond); } }

        /// <summary>
        /// Error (for writing to database)
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Error child Execution Context ID
        /// </summary>
        public string ErrorChildGroupId { get; private set; }

        /// <summary>
        /// Enumerate input parameters for the process
        /// </summary>
        public IEnumerable<InputParameter> GetInputParameters()
        {
            if (inputParametersObject == null)
            {
                return Enumerable.Empty<InputParameter>();
            }

            // Values are taken from the public properties of the input object by reflection, with
            // one InputParameter per property.
            return inputParametersObject.GetType().GetProperties().Select(p => new InputParameter(GroupId, p.Name, p.GetValue(inputParametersObject).DisplayValue()));
        }

        /// <summary>
        /// Modify hash code implementation so that logged executions aren't grouped
        /// </summary>
        public override int GetHashCode()
        {
            // This must stay consistent with Equals: every field used here is also compared there.
            // Overflow simply wraps, because the default context is unchecked.
            return
                ProcessId.GetHashCode() * 13 + // Most significant type of group
                Context.GetHashCode() * 7 +
                (int)((groupStartTimeSeconds * 5) % int.MaxValue) +
                (Error == null ? 0 : ExceptionHelpers.GetInnerStackTrace(Error).GetHashCode()) +
                forceNewGroupToken.GetHashCode(); // Prevents logged executions being grouped
                
        }

        /// <summary>
        /// Force this group to become a new group inside the group statistics collection
        /// </summary>
        public void ForceNewGroup()
        {
            // Equals compares this token, so after the call the group never equals any other
            // group, including one built from an identical context.
            this.forceNewGroupToken = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Include error comparision for determining equality. Comparing error properties and stack trace, since error may be deserialized to a different object.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ExecutionGroup;

            return other != null &&
                other.forceNewGroupToken == forceNewGroupToken &&
                other.ProcessId == ProcessId &&
                other.Context == Context &&
                other.groupStartTimeSeconds == groupStartTimeSeconds &&
                AreEqual(other.Error, Error);
        }

        private static bool AreEqual(Exception exception1, Exception exception2)
        {
            // Two errors match only when both are null, or both are present with equal inner stack
            // traces. Exception types and messages are ignored.
            return exception1 == null && exception2 == null ||
                exception1 != null && exception2 != null && ExceptionHelpers.GetInnerStackTrace(exception1) == ExceptionHelpers.GetInnerStackTrace(exception2);
        }
    }
}
