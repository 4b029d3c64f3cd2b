using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Runtime.Metrics;
using Lanmeno.Beltaro.Runtime.Metrics.Reports;
using Lanmeno.Beltaro.Runtime.Sdk;
using Xunit;

namespace Lanmeno.Beltaro.Runtime.Tests
{
    public class ExecutionMetricsTests : IDisposable
    {
        private readonly string metricsFolder = Directory.CreateTempSubdirectory("metrics").FullName;

        public void Dispose() => Directory.Delete(metricsFolder, true);

        [Fact]
        public void AFinishedProcessRunIsStoredAndReportedAsASuccess()
        {
            var contextManager = new ContextManager();
            var metricsManager = new MetricsManager(metricsFolder);
            metricsManager.Start();
            // As the solution host does: every process context reports its log to the metrics.
            contextManager.ProcessContextCreated += (_, e) =>
                e.NewProcessContext.ProcessLogOccurred += (_, log) => metricsManager.ProcessLog(log.LogType, log.Id, log.FullName, () => log.HasData ? log.GetData() : null);

            var processContext = contextManager.GetProcessContextFactory().Create(null);
            var execution = new ExecutionContextFactory().Create("process-1", null, new { Value = 1 }, null);
            processContext.Log(ProcessLogType.ProcessStart, "process-1", "Main.Process", null);
            processContext.Log(ProcessLogType.ProcessEnd, "process-1", "Main.Process", () => execution);
            // Stopping writes what is still buffered.
            metricsManager.Dispose();

            var results = ReportRepository.RunReport(metricsFolder, new ExecutionSummaryReportRunner(
                new ExecutionSummaryReport(DateTime.UtcNow.AddHours(-1), beltaroItemCriterion: new BeltaroItemCriterion { ProcessId = "process-1" })));

            var result = Assert.Single(results);
            Assert.True(result.Success);
            Assert.Equal(1, result.Count);
        }
    }
}
