/*
 * Reads daily log files for a date range. One method copies each UTC day's file into a zip in the
 * temp folder; the other streams parsed entries whose timestamps fall in the range. Callers supply
 * a function mapping a day to its file path or reader. An entry is the lines up to and including
 * one containing "DateTime=", followed by a blank line that is skipped. Parse takes the level from
 * text before the first colon and drops the last four lines from the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    public static class LogUtilities
    {
        public static string GetLogZipFile(DateTimeOffset fromDate, DateTimeOffset toDate, Func<DateTime, string> getLogFilePath)
        {
            if (fromDate > toDate)
            {
                throw new Exception("From date cannot be larger than to date.");
            }

            // The start is rounded down to midnight UTC so each step covers a whole day; for
            // example, 3 May 15:00 +02:00 becomes 3 May 00:00 UTC, and with toDate 5 May 09:00 UTC
            // the loop requests 3, 4 and 5 May.
            fromDate = new DateTimeOffset(fromDate.UtcDateTime.Date, TimeSpan.Zero);
            toDate = toDate.ToUniversalTime();

            // The name is random under the temp path, and CreateNew throws if it already exists;
            // nothing here deletes the file whose path is returned.
            var zipLogFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            using (var zipLogFileStream = new FileStream(zipLogFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (var logArchive = new ZipArchive(zipLogFileStream, ZipArchiveMode.Create))
            {
                do
                {
                    var currentLogFilePath = getLogFilePath(DateTime.SpecifyKind(fromDate.Date, DateTimeKind.Utc));

                    // Days without a file are skipped, and each zip entry takes only the file's
                    // name.
                    if (File.Exists(currentLogFilePath))
                    {
                        // FileShare.ReadWrite lets the copy proceed while another writer still has
                        // the file open.
                        using (var logEntryStream = logArchive.CreateEntry(Path.GetFileName(currentLogFilePath)).Open())
                        using (var logFileStream = new FileStream(currentLogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            logFileStream.CopyTo(logEntryStream);
                        }
                    }
                    fromDate = fromDate.AddDays(1);
                } while (fromDate <= toDate);
            }

            return zipLogFile;
        }

        /// <summary>
        /// As an iterator, nothing runs, not even the date check, until enumeration begins.
        /// </summary>
        public static IEnumerable<LogEntry> GetLogEntries(DateTime fromDate, DateTime toDate, Func<DateTime, StreamReader> getReader)
        {
            if (fromDate > toDate)
            {
                throw new Exception("From date cannot be larger than to date.");
            }

            // Both bounds become UTC; a DateTime of Unspecified kind is treated as local here.
            fromDate = fromDate.ToUniversalTime();
            toDate = toDate.ToUniversalTime();

            // Lines are not cleared between days, so an entry split across two files carries over
            // into the next file.
            List<string> currentLogEntryLines = new List<string>();

            // Every date from the start's date up to toDate is read; for example, 1 May 10:00 to 2
            // May 08:00 reads 1 May and 2 May.
            var currentDate = fromDate.Date;

            while (currentDate <= toDate)
            {
                using (var logFileReader = getReader(currentDate))
                {
                    while (logFileReader.Peek() >= 0)
                    {
                        var currentLine = logFileReader.ReadLine();
                        currentLogEntryLines.Add(currentLine);

                        // Check if this is the last line of a log entry
                        if (currentLine.Contains("DateTime="))
                        {
                            // Parses the line with its first "DateTime=" removed, using the
                            // current culture; on failure the gathered lines are dropped without
                            // yielding.
                            var isValidEntryDate = DateTime.TryParse(
                                    RemoveString(
                                    currentLogEntryLines.Last(),
                                    "DateTime="), out var logEntryDate);

                            // Filters by each entry's own timestamp, so entries on the first day
                            // earlier than fromDate's time are skipped.
                            if (isValidEntryDate && currentLogEntryLines.Any() && LogDateWithinSearchPeriod(
                                    fromDate, 
                                    toDate, 
                                    logEntryDate.ToUniversalTime()))
                            {
                                yield return Parse(currentLogEntryLines);
                            }

                            // Resets for the next entry; the following ReadLine discards the blank
                            // separator and returns null at end of file.
                            currentLogEntryLines.Clear();
                            // Skip emppty line
                            logFileReader.ReadLine();
                        }
                    }
                    currentDate = currentDate.AddDays(1);
                }
            }
        }

        /// <summary>
        /// Needs at least four lines, or GetRange throws; the last line holds the timestamp, and it
        /// and the three lines before it are left out of the message.
        /// </summary>
        private static LogEntry Parse(List<string> logEntryLines)
        {
            var dateTimeOfLog = DateTime.Parse(RemoveString(
                logEntryLines[logEntryLines.Count - 1], 
                "DateTime="));
            
            var logDate = dateTimeOfLog.ToUniversalTime();

            var logMessage = string.Join(
                Environment.NewLine, 
                logEntryLines.GetRange(0, logEntryLines.Count - 4));

            // For example, "Warn: disk low" gives "Warn"; a message with no colon makes Substring
            // throw.
            var logLevelText = logMessage.Substring(0, logMessage.IndexOf(':'));

            LogLevel logLevel;
            switch (logLevelText)
            {
                case "Info":
                    logLevel = LogLevel.Information;
                    break;
                case "Error":
                    logLevel = LogLevel.Error;
                    break;
                case "Trace":
                    logLevel = LogLevel.Trace;
                    break;
                case "Warn":
                    logLevel = LogLevel.Warning;
                    break;
                case "Fatal":
                    logLevel = LogLevel.Fatal;
                    break;
                // Any other prefix throws, and the exception reaches whoever is enumerating
                // GetLogEntries.
                default:
                    throw new Exception($"Unhandled log level: {logLevelText}");
            }

            // Drops the level, its colon and leading whitespace, so "Warn: disk low" becomes "disk
            // low".
            logMessage = logMessage.Substring(logLevelText.Length + 1, logMessage.Length - (logLevelText.Length + 1)).TrimStart();

            // For messages with stactrace info, we can get the better view by 
            // cutting off stactrace at first entry point.
            var atStackTace = Environment.NewLine + "   at ";
            // Finds a new line followed by "   at ", so "Failed" plus a new line and "   at X.Y()"
            // keeps only "Failed".
            var firstOccuranceOfStackTrace = logMessage.IndexOf(atStackTace);
            if (firstOccuranceOfStackTrace != -1)
            {
                logMessage = logMessage.Substring(0, firstOccuranceOfStackTrace);
            }

            return new LogEntry(logMessage, logDate, logLevel);
        }

        private static bool LogDateWithinSearchPeriod(DateTime fromDate, DateTime toDate, DateTime logDate)
        {
            // Both bounds are inclusive, and all three values are UTC by this point.
            return logDate >= fromDate && logDate <= toDate;
        }


        private static string RemoveString(string original, string remove)
        {
            // Removes only the first occurrence and keeps any text before it.
            return original.Remove(original.IndexOf(remove), remove.Length);
        }
    }
}
