using System;
using System.Collections.Generic;

using Lanmeno.IxnoTo.Api.Analytics;

namespace Lanmeno.IxnoTo.UI.Debug
{
    /// <summary>
    /// Controls logpoints.
    /// </summary>
    internal sealed class LogpointsController
    {
        /// <summary>
        /// Indicates whether the id is a logpoint.
        /// </summary>
        public bool HasLogpoint(string id)
        {
            return logpoints.Contains(id);
        }

        /// <summary>
        /// Add (a single) logpoint.
        /// </summary>
        public void AddLogpoint(string id)
        {
            logpoints.Add(id);
            // The analytics event is sent even when the id was already present, so a repeated add
            // reports "On" again without changing the set.
            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Logging", "On");
        }

        /// <summary>
        /// Remove (a single) logpoint.
        /// </summary>
        public void RemoveLogpoint(string id)
        {
            logpoints.Remove(id);
            // The analytics event is sent even when the id was not present, so removing an unknown
            // id still reports "Off".
            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Logging", "Off");
        }

        /// <summary>
        /// Resets the collection of logpoints.
        /// </summary>
        public void Reset()
        {
            // Clearing sends no analytics event, unlike adding or removing a single logpoint.
            logpoints.Clear();
        }

        /// <summary>
        /// The logpoints.
        /// </summary>
        public IReadOnlyCollection<string> Logpoints
        {
            // Returns the live set, not a copy, so callers see later adds and removes.
            get { return logpoints; }
        }

        // The private storage for the logpoints collection
        private readonly HashSet<string> logpoints = new HashSet<string>();
    }
}
