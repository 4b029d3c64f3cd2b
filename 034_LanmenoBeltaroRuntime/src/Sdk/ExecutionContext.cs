/*
 * Records one execution of a service within a process: a new GUID identifier, a UTC start time and
 * the inputs, linked to a parent execution so nested runs form a chain. Error and last-child
 * details are settable so callers can update them as the run goes on.
 */
using System;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    public class ExecutionContext : IExecutionContext
    {
        public ExecutionContext(string processId, string serviceId,
            object inputParameters, ExecutionContext parentExecutionContext)
        {
            ExecutionContextId = Guid.NewGuid().ToString();
            StartTime = DateTime.UtcNow;
            ProcessId = processId;
            ServiceId = serviceId;
            InputParameters = inputParameters;
            ParentExecutionContext = parentExecutionContext;
            AllowGroupMerge = true;
        }

        public string ExecutionContextId { get; }

        public DateTime StartTime { get; }

        public string ProcessId { get; }

        public string ServiceId { get; }

        public object InputParameters { get; }

        public ExecutionContext ParentExecutionContext { get; }

        public Exception Error { get; set; }

        /// <summary>
        /// Recomputed from the UTC clock on each read, so it keeps growing while the run lasts.
        /// </summary>
        public TimeSpan CurrentDuration { get { return DateTime.UtcNow - StartTime; } }

        public string LastChildExecutionContextId { get; set; }

        public Exception LastChildExecutionContextError { get; set; }

        public bool AllowGroupMerge { get; set; }
    }
}
