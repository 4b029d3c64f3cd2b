/*
 * Holds two preformatted statistics texts, a short one and a full one, fixed at construction.
 */
namespace Lanmeno.IxnoTo.Api.Model
{
    public class DebugStatistics
    {
        public DebugStatistics(string mainStats, string allStats)
        {
            MainStats = mainStats;
            AllStats = allStats;
        }

        public string MainStats { get; }
        public string AllStats { get; }
    }
}
