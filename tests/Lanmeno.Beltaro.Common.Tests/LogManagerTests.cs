/*
 * Initializes the log manager on a fresh temporary folder and logs one formatted entry. It flushes
 * NLog so the entry reaches the file, then reads entries from five minutes before to five minutes
 * after now through the server log reader. It expects exactly one entry, with the formatted text
 * and level, and a log file path inside the folder.
 */
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Xunit;

namespace Lanmeno.Beltaro.Common.Tests
{
    public class LogManagerTests
    {
        [Fact]
        public void EntryLoggedAfterInitializeIsReadBackFromTheServerLog()
        {
            var logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logFolder);
            try
            {
                LogManager.Instance.Initialize(logFolder);

                LogManager.Instance.GetCurrentClassLogger().Log(LogLevel.Information, "Solution {0} started", "Orders");
                NLog.LogManager.Flush();

                var entries = LogUtilities.GetLogEntries(DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5),
                    date => LogManager.Instance.GetLogReader(LogManager.ServerLogTargetName, date)).ToList();

                var entry = Assert.Single(entries);
                Assert.Equal("Solution Orders started", entry.Description);
                Assert.Equal(LogLevel.Information, entry.Level);
                Assert.StartsWith(logFolder, LogManager.Instance.GetLogFilePath(LogManager.ServerLogTargetName, DateTime.Now));
            }
            finally
            {
                // NLog is shut down before the folder is deleted, so no target writes into it
                // afterwards.
                NLog.LogManager.Shutdown();
                Directory.Delete(logFolder, true);
            }
        }
    }
}
