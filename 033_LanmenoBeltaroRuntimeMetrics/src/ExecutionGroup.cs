/*
 * Decides which finished execution contexts are merged into one statistics bucket. Two groups are
 * equal when these all match: process id, ancestor process chain, start minute, inner error stack
 * trace and a forcing token. The dictionary in ExecutionLogger relies on GetHashCode and Equals
 * agreeing on these. Input parameters are kept only from failed contexts and read back by
 * reflection at flush time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExecutionContext = Lanmeno.Beltaro.Runtime.Sdk.ExecutionContext;
using Exception = System.Exception;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Logging;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	internal class ExecutionGroup
	{
		readonly long groupStartTimeMinutes;
		readonly object inputParametersObject;
		string forceNewGroupToken = string.Empty;

		ExecutionGroup(ExecutionContext executionContext)
		{
			GroupId = executionContext.ExecutionContextId;
			ParentGroupId = executionContext.ParentExecutionContext?.ExecutionContextId;
			ProcessId = executionContext.ProcessId;
			ServiceId = executionContext.ServiceId;
			Error = executionContext.Error;
			// ExecutionLogger writes the parent's LastChild fields each time a child finishes. A
			// matching inner stack trace therefore shows that this error came up from that child.
			if (executionContext.Error != null && AreEqual(executionContext.Error, executionContext.LastChildExecutionContextError))
			{
				ErrorChildGroupId = executionContext.LastChildExecutionContextId;
			}
			// Truncated to whole minutes, so runs that start at 10:15:02 and at 10:15:58 share a
			// bucket.
			groupStartTimeMinutes = executionContext.StartTime.Ticks / TimeSpan.TicksPerMinute;
			inputParametersObject = executionContext.Error == null ? null : executionContext.InputParameters;
			// The stack is filled from this context up to the root, and joining it yields the root
			// first: C under B under A gives A.B.C.
			var stack = new Stack<string>();
			ExecutionContext cursor = executionContext;
			while (cursor != null) {
				stack.Push(cursor.ProcessId);
				cursor = cursor.ParentExecutionContext;
			}
			Context = string.Join(".", stack);
		}
		public string GroupId { get; }
		public string ParentGroupId { get; }
		public string ProcessId { get; }
		public string ServiceId { get; }
		public string Context { get; }
		public DateTime GroupStartTime => new DateTime(groupStartTimeMinutes * TimeSpan.TicksPerMinute);
		public Exception Error { get; }
		public string ErrorChildGroupId { get; }

		public IEnumerable<InputParameter> GetInputParameters()
		{
			if (inputParametersObject == null)
			{
				return Enumerable.Empty<InputParameter>();
			}
			return inputParametersObject.GetType().GetProperties().Select(p => new InputParameter(GroupId, p.Name, p.GetValue(inputParametersObject).DisplayValue()));
		}

		/// <summary>
		/// This takes effect only before the group is added as a dictionary key, because it changes
		/// both the hash and equality.
		/// </summary>
		public void ForceNewGroup()
		{
			forceNewGroupToken = Guid.NewGuid().ToString();
		}

		public override int GetHashCode() =>
			ProcessId.GetHashCode() * 13
			+ Context.GetHashCode() * 7
			+ (int)((groupStartTimeMinutes * 5) % 2147483647)
			+ (Error == null ? 0 : Error.GetInnerStackTrace().GetHashCode())
			+ forceNewGroupToken.GetHashCode();

		public override bool Equals(object obj) =>
			obj is ExecutionGroup o
			&& o.forceNewGroupToken == forceNewGroupToken
			&& o.ProcessId == ProcessId
			&& o.Context == Context
			&& o.groupStartTimeMinutes == groupStartTimeMinutes
			&& AreEqual(o.Error, Error);

		public static ExecutionGroup CreateNewGroupFromContext(ExecutionContext executionContext)
		{
			return new ExecutionGroup(executionContext);
		}

		static bool AreEqual(Exception exception1, Exception exception2)
			=> exception1 == null && exception2 == null || exception1 != null && exception2 != null &&
				exception1.GetInnerStackTrace() == exception2.GetInnerStackTrace();
	}
}
