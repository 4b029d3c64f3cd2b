using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace Lanmeno.Beltaro.Server.API.Manager {
    /// <summary>
    /// The resource usage of any executing process at the point a measurement was taken.
    /// </summary>
    public class SolutionResourceSnapshot {
		/// <summary>
		/// The name of the solution.
		/// </summary>
        public string SolutionName;

		/// <summary>
		/// The process ID of the solution.
		/// </summary>
        public int ProcessID;

		/// <summary>
		/// The amount of CPU being used by the process, between 0 and 100 (percent).
		/// </summary>
        public double CpuPercentage;

		/// <summary>
		/// The amount of Memory being used by the process.
		/// </summary>
        public long Memory;

		/// <summary>
		/// MinValue marks a snapshot whose processor time was never read.
		/// </summary>
		private DateTime currentDateTime;
		private TimeSpan totalProcessorTime = TimeSpan.MinValue;

		/// <summary>
		/// Captures the resource usage of a process at the time of instantiation.
		/// </summary>
		/// <param name="solution">The solution to measure.</param>
		/// <param name="lastMeasurement">The last time a measurement was taken.</param>
		public SolutionResourceSnapshot(SolutionIdentifier solution, SolutionResourceSnapshot lastMeasurement) {
            ProcessID = solution.ProcessID;
            SolutionName = solution.Name;
            currentDateTime = DateTime.Now;
            try {
                var process = Process.GetProcessById(solution.ProcessID); 
                totalProcessorTime = process.TotalProcessorTime;
                Memory = process.WorkingSet64; 
            } catch (Exception) {
                // On a process that has exited or cannot be read, the usage is zero.
                totalProcessorTime = TimeSpan.FromTicks(0);
                Memory = 0;
            }

            if (lastMeasurement != null) {
                double totalTimeMs = (totalProcessorTime - lastMeasurement.totalProcessorTime).TotalMilliseconds;
                double measurementIntervalMs = (currentDateTime - lastMeasurement.currentDateTime).TotalMilliseconds;

                // Calculate percentage of time used by solution
                this.CpuPercentage = (totalTimeMs / measurementIntervalMs) / Environment.ProcessorCount * 100;
                // Goes negative when the process restarted or could not be read, because its
                // processor time then drops below the previous value.
                if (this.CpuPercentage < 0) {
					this.CpuPercentage = 0;
                }
            }
        }
    }	

	/// <summary>
	/// Periodically fetches resource usage metadata for the any executing processes.
	/// </summary>
    public class ResourceMonitor {
        /// <summary>
        /// The current resource usage of all executing solutions (solutions with a non-zero ProcessID)
        /// </summary>
        public List<SolutionResourceSnapshot> ResourceStatistics = new List<SolutionResourceSnapshot>();

        const int updateInterval = 5000;

        /// <summary>
        /// Start the ResourceMonitor at default intervals of 5 seconds.
        /// </summary>
        private readonly Func<IEnumerable<SolutionIdentifier>> getSolutionIdentifiers;

        public ResourceMonitor(Func<IEnumerable<SolutionIdentifier>> getSolutionIdentifiers) {
            this.getSolutionIdentifiers = getSolutionIdentifiers;
			// Background thread, so it does not keep the process alive; it runs for the process
			// lifetime with no stop.
			Thread statisticsUpdater = new Thread(delegate () {
				while (true) {
					Update();
					Thread.Sleep(updateInterval);   // Don't run too often
				}
			}); 
            statisticsUpdater.IsBackground = true;
            statisticsUpdater.Start();
        }
		
		// Called when the update interval has passed
		private void Update() {
            // Replaces the whole list rather than mutating it, so readers see the old or the new
            // list. The previous snapshot is matched by solution name.
            this.ResourceStatistics = getSolutionIdentifiers().Select(solution => {
                return new SolutionResourceSnapshot(solution, ResourceStatistics.FirstOrDefault(v => v.SolutionName == solution.Name));
            }).ToList();
		}

    }
}
