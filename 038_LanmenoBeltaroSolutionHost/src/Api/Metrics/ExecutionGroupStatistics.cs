using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Common.SDK.Helpers;

namespace Lanmeno.Beltaro.SolutionHost.API.Metrics
{
    internal class ExecutionGroupStatistics
    {
        /// <summary>
        /// Durations are appended in call order, with no locking. Concurrent Add calls need
        /// external synchronization.
        /// </summary>
        private List<TimeSpan> durations = new List<TimeSpan>();

        /// <summary>
        /// Instantiate object with an execution group
        /// </summary>
        /// <param name="executionGroup">Execution group</param>
        public ExecutionGroupStatistics(ExecutionGroup executionGroup)
        {
            this.ExecutionGroup = executionGroup;
        }

        /// <summary>
        /// Execution group (read-only)
        /// </summary>
        public ExecutionGroup ExecutionGroup { get; private set; }

        /// <summary>
        /// Durations for each execution that included this group
        /// </summary>
        public IEnumerable<TimeSpan> Durations { get { return durations; } }

        public void Add(TimeSpan duration)
        {
            durations.Add(duration);
        }
    }
}
