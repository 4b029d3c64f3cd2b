using System;
using Lanmeno.Beltaro.Common.Sdk.Logging;

namespace Lanmeno.Beltaro.Server.Core.Helpers
{
    internal static class LogHelpers
    {
        /// <summary>
        /// The download name of a log zip file: the log's name and the dates it covers, in the
        /// log files' own date format, e.g. Server_2020-02-01_2020-02-22.zip.
        /// </summary>
        public static string GetFileDownloadName(string name, DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            return $"{name}{fromDate.ToString(LogManager.DateFormat)}{toDate.ToString(LogManager.DateFormat)}.zip";
        }
    }
}
