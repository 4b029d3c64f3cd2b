namespace Lanmeno.Beltaro.Runtime.SDK
{
    using System;

    // Represents the context of an execution of a service or process.
    public class ExecutionContext
    {
        /// <summary>
        /// Each context gets a new GUID and a UTC start time; merging with the parent is allowed by
        /// default.
        /// </summary>
        public ExecutionContext(string processId, string serviceId, object inputParameters, ExecutionContext parentExecutionContext)
        {
            ExecutionContextId = Guid.NewGuid().ToString();
            StartTime = DateTime.UtcNow;
            ProcessId = processId;
            ServiceId = serviceId;
            InputParameters = inputParameters;
            ParentExecutionContext = parentExecutionContext;
            AllowGroupMerge = true;
        }

        // Gets the unique identifier of this execution context.
        public string ExecutionContextId { get; private set; }

        // Gets the start time of this execution context.
        public DateTime StartTime { get; private set; }

        // Gets the ID of the process being executed.
        public string ProcessId { get; private set; }

        // Gets the ID of the service being executed.
        public string ServiceId { get; private set; }

        // Gets the input parameters of the execution.
        public object InputParameters { get; private set; }

        // Gets the parent execution context.
        public ExecutionContext ParentExecutionContext { get; private set; }

        // Gets the time elapsed since the start of this execution context.
        public TimeSpan CurrentDuration
        {
            // Measured in UTC, so it is unaffected by local clock or daylight-saving changes.
            get { return DateTime.UtcNow - StartTime; }
        }

        // Gets or sets the exception raised by this execution context.
        public Exception Error { get; set; }

        // Gets or sets the ID of the child execution context in which an exception has most recently been raised.
        public string LastChildExecutionContextId { get; set; }

        // Gets or sets the exception raised by the child execution context with ID LastChildExecutionContextId

        public Exception LastChildExecutionContextError { get; set; }

        // Gets or sets whether this execution can be merged with its parent, in the case that the parent is compatible (e.g. a TryCatch).
        public bool AllowGroupMerge { get; set; }
    }
}
