using System;

namespace Lanmeno.Beltaro.Beltaro5.Loader.Logging
{
    /// <summary>
    /// Writes the loader's progress to standard output, which the converter reads line by line.
    /// </summary>
    internal static class Logger
    {
        public static void LogVerbose(string message) => Console.Out.WriteLine(message);

        /// <summary>
        /// Each "{0}" in the message becomes the suffix, so the lines that carry it are read as
        /// warnings.
        /// </summary>
        public static void LogVerbose(string message, string suffix) => Console.Out.WriteLine(message.Replace("{0}", suffix));
    }
}
