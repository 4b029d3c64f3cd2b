/*
 * Reads per-day log files, where caller-supplied callbacks map each day to a file or reader. It
 * can copy whole files into a temporary zip, or parse them into log entries for a time range. Both
 * methods walk day by day from the start to the end in UTC. Parsing buffers lines until one
 * containing DateTime= closes a record, then reads that record's trailing fields from the bottom
 * up.
 */
namespace Lanmeno.Beltaro.Common.SDK.Logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// Log related utilities.
    /// </summary>
    public static class LogUtilities
    {
        /// <summary>
        /// Returns a file containing a zipped up set of log files.
        /// </summary>
        public static string GetLogZipFile(DateTimeOffset fromDate, DateTimeOffset toDate, Func<DateTime, string> getLogFilePath)
        {
            if (fromDate > toDate)
                throw new Exception("From date cannot be larger than to date.");

            // The start is cut to the beginning of its day so that the first day's file is
            // included whole. Example: if the start becomes day D at midnight and the end is D+2
            // 09:00, files for D, D+1 and D+2 are requested, and the loop stops once D+3 passes
            // the end.
            fromDate = fromDate.Date.ToUniversalTime();
            toDate = toDate.ToUniversalTime();

            var zipFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            using (var zipFileStream = new FileStream(zipFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (var archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
            {
                do
                {
                    var logFile = getLogFilePath(DateTime.SpecifyKind(fromDate.Date, DateTimeKind.Utc));

                    // Days whose file does not exist are skipped without error, so the zip can end
                    // up with no entries.
                    if (File.Exists(logFile))
                    {
                        using (var entryStream = archive.CreateEntry(Path.GetFileName(logFile)).Open())
                        using (var logFileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The source file is opened with FileShare.ReadWrite, so it can still
                            // be read while another process has it open for writing.
                            logFileStream.CopyTo(entryStream);
                        }
                    }
                    fromDate = fromDate.Date.AddDays(1);
                }
                while (fromDate <= toDate);
            }

            // The caller owns the returned temporary file; this method does not delete it.
            return zipFile;
        }

        /// <summary>
        /// Returns all log entries for a given time period.
        /// </summary>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        /// <param name="getReader">Returns a StreamReader for a given date</param>
        public static IEnumerable<LogEntry> GetLogEntries(DateTime fromDate, DateTime toDate, Func<DateTime, StreamReader> getReader)
        {
            // This method is an iterator, so this check and everything below run only when
            // enumeration starts, not at the call.
            if (fromDate > toDate)
                throw new Exception("From date cannot be larger than to date.");

            fromDate = fromDate.ToUniversalTime();
            toDate = toDate.ToUniversalTime();
            List<string> buffer = new List<string>();

            do
            {
                StreamReader logFileReader = null;
                try
                {
                    logFileReader = getReader(fromDate.Date);

                    while (logFileReader.Peek() >= 0)
                    {
                        var line = logFileReader.ReadLine();
                        buffer.Add(line);
                        // A line containing DateTime= ends a record. The record is yielded only if
                        // its timestamp parses and lies within the range, and the buffer is
                        // cleared either way.
                        if (line.Contains("DateTime="))
                        {
                            DateTime dateTime;
                            var success = DateTime.TryParse(RemoveString(buffer.Last(), "DateTime="), out dateTime);
                            if ((success && buffer.Any() && LogDateWithinSearchPeriod(fromDate, toDate, dateTime.ToUniversalTime())))
                                yield return ConvertToObject(buffer);
                            buffer.Clear();
                        }
                    }
                    fromDate = fromDate.Date.AddDays(1);
                }
                finally
                {
                    // This finally block also runs when a consumer stops enumerating early, so
                    // each day's reader is closed.
                    if (logFileReader != null)
                    {
                        logFileReader.Close();
                        logFileReader.Dispose();
                        logFileReader = null;
                    }
                }
            }
            while (fromDate <= toDate);
        }

        /// <summary>
        /// Converts buffer content to object
        /// </summary>
        private static LogEntry ConvertToObject(List<string> buffer)
        {
            // A record is expected to end with Logger, ProcessID, ThreadId and DateTime lines in
            // that order, so they are read backwards from the last line, leaving i at the last
            // message line.
            int i = buffer.Count - 1;
            var date = DateTime.Parse(RemoveString(buffer.ElementAt(i--), "DateTime=")).ToUniversalTime();
            var threadid = RemoveString(buffer.ElementAt(i--), "ThreadId=");
            var processId = RemoveString(buffer.ElementAt(i--), "ProcessID=");
            var logger = RemoveString(buffer.ElementAt(i--), "Logger=");
            var logString = string.Empty;
            // Message lines are joined with no separator. Example: the buffer ["Info: started",
            // "Logger=A", "ProcessID=7", "ThreadId=3", "DateTime=..."] leaves i at 0, which gives
            // level Info and message "started".
            logString = buffer.Where((t, lineNumber) => lineNumber <= i).Aggregate(logString, (current, t) => current + t);
            logString = logString.Trim();
            string level = logString.Substring(0, logString.IndexOf(':'));
            LogLevel result;
            switch (level)
            {
                case @"Info":
                    result = LogLevel.Information;
                    break;
                case @"Error":
                    result = LogLevel.Error;
                    break;
                case @"Trace":
                    result = LogLevel.Trace;
                    break;
                case @"Warn":
                    result = LogLevel.Warning;
                    break;
                case @"Fatal":
                    result = LogLevel.Fatal;
                    break;
                default:
                    // Any other level prefix throws, and the exception ends the enumeration in
                    // GetLogEntries.
                    throw new Exception("Invalid level specified.");
            }
            logString = logString.Substring(level.Length + 1).TrimStart();
            return new LogEntry(logString, logger, processId, threadid, date, result);
        }

        /// <summary>
        /// Determines whether the specified dateTime to check is between from and to dateTime
        /// </summary>
        private static bool LogDateWithinSearchPeriod(DateTime fromDate, DateTime toDate, DateTime logDate)
        {
            // Both bounds are inclusive.
            return logDate >= fromDate && logDate <= toDate;
        }

        private static string RemoveString(string original, string remove)
        {
            return original.Remove(original.IndexOf(original), remove.Length);
        }
    }
}
