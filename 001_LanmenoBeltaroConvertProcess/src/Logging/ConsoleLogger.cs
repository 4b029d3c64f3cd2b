/*
 * Writes each log message as a console line whose colour depends on the level: red for errors,
 * yellow for warnings, green for info and the default colour for verbose. Any other level, such as
 * Off, writes nothing.
 */
using Lanmeno.Beltaro.Convert.Api.Logging;

namespace Lanmeno.Beltaro.Convert.Process.Logging;

internal class ConsoleLogger : ILogger
{    
    public void Log(string value, System.Diagnostics.TraceLevel level)
    {
        switch (level)
        {
            case System.Diagnostics.TraceLevel.Error:
                WriteConsole(value, ConsoleColor.Red);
                break;
            case System.Diagnostics.TraceLevel.Info:
                WriteConsole(value, ConsoleColor.Green);
                break;
            case System.Diagnostics.TraceLevel.Verbose:
                Console.WriteLine(value);
                break;
            case System.Diagnostics.TraceLevel.Warning:
                WriteConsole(value, ConsoleColor.Yellow);
                break;
        }
    }

    public void Dispose()
    {
        // No cleanup needed
    }

    internal static void WriteConsole(string value, ConsoleColor colour)
    {
        // The colour is reset after each line, so later output, including verbose lines, uses the
        // default colour.
        Console.ForegroundColor = colour;
        Console.WriteLine(value);
        Console.ResetColor();
    }
}
