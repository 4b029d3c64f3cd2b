using System;
using System.Collections.Generic;

using Lanmeno.IxnoTo.Api.Analytics;

namespace Lanmeno.IxnoTo.UI.Debug
{
    /// <summary>
    /// Controls breakpoints.
    /// </summary>
    internal sealed class BreakpointsController
    {
        /// <summary>
        /// Indicates whether the id is a breakpoint.
        /// </summary>
        public bool HasBreakpoint(string id)
        {
            return breakpoints.Contains(id);
        }

        /// <summary>
        /// Add (a single) breakpoint.
        /// </summary>
        public void AddBreakpoint(string id)
        {
            breakpoints.Add(id);
            // The analytics event is sent even when the id was already present, so a repeated add
            // reports "On" again without changing the set.
            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Breakpoint", "On");
        }

        /// <summary>
        /// Remove (a single) breakpoint.
        /// </summary>
        public void RemoveBreakpoint(string id)
        {
            breakpoints.Remove(id);
            // The analytics event is sent even when the id was not present, so removing an unknown
            // id still reports "Off".
            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Breakpoint", "Off");
        }

        /// <summary>
        /// Resets the collection of breakpoints.
        /// </summary>
        public void Reset()
        {
            // Clearing sends no analytics event, unlike adding or removing a single breakpoint.
            breakpoints.Clear();
        }

        /// <summary>
        /// The breakpoints.
        /// </summary>
        public IReadOnlyCollection<string> Breakpoints
        {
            // Returns the live set, not a copy, so callers see later adds and removes.
            get { return breakpoints; }
        }

        // The private storage for the breakpoints collection
        private readonly HashSet<string> breakpoints = new HashSet<string>();
    }
}
