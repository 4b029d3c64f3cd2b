using System.Diagnostics;
using Lanmeno.Beltaro.Convert.Api.Logging;

namespace Lanmeno.Beltaro.Convert.Process.Logging;

/// <summary>
/// Fans each message out to every registered logger and records whether errors, info or warnings
/// were seen, for the final result summary.
/// </summary>
internal class MultiLogger : ILogger
{
    /// <summary>
    /// A set, so adding the same logger instance twice still writes each message once.
    /// </summary>
    private readonly HashSet<ILogger> loggers;
    private readonly List<string> warnings;

    public MultiLogger()
    {
        loggers = new HashSet<ILogger>();
        warnings = new List<string>();
    }

    public bool HasInfo { get; private set; }
    public bool HasWarnings => warnings.Any();
    public bool HasErrors { get; private set; }

    public void Add(ILogger logger)
    {
        loggers.Add(logger);
    }

    public void Log(string value, TraceLevel level)
    {
        CallAllLoggers(value, level);
    }

    /// <summary>
    /// Logs the passed value to all loggers without applying any formatting. 
    /// Used internally to log things like the version, conversion parameters and conversion result.
    /// </summary>
    /// <param name="value">The value to log.</param>
    /// <param name="level">The <see cref="TraceLevel"/> of the value.</param>
    public void LogUnformatted(string value, TraceLevel level)
    {
        // Unformatted messages skip the statistics, so result and summary lines never count as
        // errors or warnings themselves.
        CallAllLoggers(value, level, formatValue: false, updateStatistics: false);
    }

    /// <summary>
    /// Logs the stored warnings to all loggers. By logging after the end of the log, all the warnings can
    /// be easily seen without that scrolling back to find them.
    /// </summary>
    public void LogWarningSummary()
    {
        foreach (var warning in warnings)
        {
            LogUnformatted(warning, TraceLevel.Warning);
        }
    }
        
    private void CallAllLoggers(string value, TraceLevel level, bool formatValue = true, bool updateStatistics = true)
    {
        // Statistics store the raw value, so the warning summary shows messages without
        // timestamps.
        if (updateStatistics)
            UpdateStatistics(value, level);

        var formattedValue = formatValue ? FormatValue(value, level) : value;
        
        foreach (var logger in loggers)
        {
            logger.Log(formattedValue, level);
        }
    }

    private void UpdateStatistics(string value, TraceLevel level)
    {
        switch (level)
        {
            case TraceLevel.Error:
                HasErrors = true;
                break;
            case TraceLevel.Info:
                HasInfo = true;
                break;
            case TraceLevel.Warning:
                warnings.Add(value);
                break;
        }
    }

    private static string FormatValue(string value, TraceLevel level)
    {
        // Produces for example "14:05:09 WARNING: text"; Verbose entries get no level tag, as in
        // "14:05:09: text".
        return string.Format("{0}{1}: {2}", 
            DateTime.Now.ToString("HH:mm:ss"),
            (new[] { TraceLevel.Warning, TraceLevel.Info, TraceLevel.Error }.Contains(level)
                ? " " + level.ToString().ToUpper()
                : string.Empty),
            value);
    }

    #region Implementation of IDisposable

    /// <summary>
    /// Disposes every registered logger, so MultiLogger owns the loggers added to it.
    /// </summary>
    public void Dispose()
    {
        foreach (var logger in loggers)
        {
            logger?.Dispose();
        }
    }

    #endregion
}
