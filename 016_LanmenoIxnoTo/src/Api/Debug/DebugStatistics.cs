/*
 * Times the executions of one function. Each start pushes the current time onto a stack, and each
 * end pops the most recent start and records the elapsed span, so nested or recursive calls pair
 * innermost first. The total adds the recorded spans plus the time elapsed so far since the latest
 * start still open.
 */
using System.Collections.Concurrent;

namespace Lanmeno.IxnoTo.Api.Debug
{
    public class DebugStatistics
    {
        public DebugStatistics(string functionId)
        {
            FunctionId = functionId;
        }

        public string FunctionId { get; }

        public int NumberOfExecutions => executionTimes.Count;

        public TimeSpan TotalExecutionTime
        {
            get
            {
                // Only the top, most recent open start is counted. Any deeper open starts add
                // nothing until they end.
                var lastExecutionTime = startTimes.TryPeek(out var startTime) ? DateTime.Now - startTime : TimeSpan.Zero;
                return new TimeSpan(executionTimes.Sum(time => time.Ticks)) + lastExecutionTime;
            }
        }

        public TimeSpan AverageExecutionTime => executionTimes.Count == 0
            ? TimeSpan.Zero
            : new(Convert.ToInt64(executionTimes.Average(time => time.Ticks)));

        public void UpdateStartStatistics() =>
            startTimes.Push(DateTime.Now);

        public void UpdateEndStatistics()
        {
            // An end without a matching start throws, and nothing is recorded.
            if (!startTimes.TryPop(out var startTime))
                throw new Exception("No start times have been registered.");

            executionTimes.Add(DateTime.Now.Subtract(startTime));
        }

        private readonly ConcurrentStack<DateTime> startTimes = new();
        private readonly BlockingCollection<TimeSpan> executionTimes = new();
    }
}
