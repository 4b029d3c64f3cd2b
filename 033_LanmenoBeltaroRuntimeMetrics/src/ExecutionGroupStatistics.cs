/*
 * Gathers the durations of every context merged into one group and reduces them to
 * whole-millisecond minimum, maximum, average and count, under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	class ExecutionGroupStatistics
	{
		private readonly object lockObject = new object();
		private readonly List<TimeSpan> durations = new List<TimeSpan>();

		public ExecutionGroupStatistics(ExecutionGroup executionGroup)
		{
			ExecutionGroup = executionGroup;
		}

		public ExecutionGroup ExecutionGroup { get; }

		public void Add(TimeSpan duration)
		{
			lock(lockObject)
			{
				durations.Add(duration);
			}
		}

		public (int minimum, int maximum, int average, int count) GetStatistics()
		{
			lock (lockObject)
			{
				// Min and Max throw on an empty list. ExecutionLogger adds a duration inside the
				// same lock that creates each entry, so the list is never empty here.
				return ((int)durations.Min().TotalMilliseconds, (int)durations.Max().TotalMilliseconds, (int)durations.Select(d => d.TotalMilliseconds).Average(), durations.Count());
			}
		}
	}
}
