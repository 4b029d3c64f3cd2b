/*
 * Holds one execution's identifiers, start time, duration figures, count, input parameters and
 * error. Success is not stored but computed from Error, so assigning any exception makes it false
 * and clearing Error makes it true.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.Metrics
{
    public class Execution
    {
        public string ExecutionId { get; set; }
        public string ParentExecutionId { get; set; }
        public string SolutionId { get; set; }
        public string ServiceId { get; set; }
        public string ProcessId { get; set; }
        public bool Success { get { return Error == null; } }
        public string ErrorId { get; set; }
        public string ErrorChildExecutionId { get; set; }
        public DateTime StartDateTime { get; set; }
        public int MinimumDuration { get; set; }
        public int MaximumDuration { get; set; }
        public int AverageDuration { get; set; }
        public int Count { get; set; }

        public List<InputParameter> InputParameters { get; set; }
        public Exception Error { get; set; }
    }
}
