/*
 * Appends each message as a UTF-8 line to a file that is created or truncated when the logger is
 * constructed, and ignores the level. FileShare.ReadWrite lets other processes open the file while
 * it is being written.
 */
using System.Text;
using Lanmeno.Beltaro.Convert.Api.Logging;

namespace Lanmeno.Beltaro.Convert.Process.Logging;

internal class FileLogger : ILogger
{    
    private readonly FileStream? logFileStream;
    
    public FileLogger(string logFile)
    {
        logFileStream = File.Open(logFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
    }

    #region Implementation of IDisposable

    public void Dispose()
    {
        logFileStream?.Dispose();
    }

    #endregion

    #region Implementation of ILogger

    public void Log(string value, System.Diagnostics.TraceLevel level)
    {
        var bytes = Encoding.UTF8.GetBytes(value + Environment.NewLine);
        logFileStream!.Write(bytes, 0, bytes.Length);
    }

    #endregion
}
