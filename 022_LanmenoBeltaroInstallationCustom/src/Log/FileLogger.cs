/*
 * Adds each message to a file as its own line, after the local time to the millisecond, for
 * example "14:03:07.125: text".
 */
using System;
using System.IO;

namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log
{
    public class FileLogger : ILogger
    {
        private readonly string filePath;

        public FileLogger(string filePath)
        {
            this.filePath = filePath;
        }

        public void Log(string data)
        {
            File.AppendAllText(filePath, $"{DateTime.Now:HH:mm:ss.fff}: {data}{Environment.NewLine}");
        }
    }
} 
