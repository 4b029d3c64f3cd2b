// Stand-in for System.Diagnostics.PerformanceCounter (Windows performance counters), whose package
// throws PlatformNotSupportedException outside Windows. It serves the one counter its callers read,
// "Processor" / "% Processor Time" / "_Total", from the first line of /proc/stat: each NextValue
// gives the busy share of all processors since the previous call, and the first call gives 0, as a
// Windows processor counter does.

using System.IO;
using System.Linq;

namespace System.Diagnostics
{
    public sealed class PerformanceCounter
    {
        private ulong lastBusy;
        private ulong lastTotal;
        private bool sampled;

        public string CategoryName { get; set; }

        public string CounterName { get; set; }

        public string InstanceName { get; set; }

        public float NextValue()
        {
            if (CategoryName != "Processor" || CounterName != "% Processor Time" || InstanceName != "_Total")
                throw new InvalidOperationException($"Counter {CategoryName}\\{CounterName}({InstanceName}) is not available.");

            // cpu user nice system idle iowait irq softirq steal ...: idle and iowait are the idle time.
            var ticks = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Skip(1).Take(8).Select(ulong.Parse).ToArray();
            var total = ticks.Aggregate(0UL, (sum, tick) => sum + tick);
            var busy = total - ticks[3] - ticks[4];

            var value = sampled && total > lastTotal ? 100f * (busy - lastBusy) / (total - lastTotal) : 0f;
            lastBusy = busy;
            lastTotal = total;
            sampled = true;
            return value;
        }
    }
}
