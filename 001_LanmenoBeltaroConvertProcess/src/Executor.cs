/*
 * Runs one solution conversion from the command line: CommandLineUtils binds the arguments to the
 * option properties, then OnExecute registers loggers, handles a version query, logs the
 * parameters, validates them, optionally clears the package cache and calls Converter.RunAsync. A
 * single MultiLogger is shared by every step, and the errors, warnings and info it records during
 * conversion decide which closing summary is printed. The exit code is 0 on success, 1 for failed
 * validation or cache clearing, and otherwise whatever the converter returns. The logger is
 * disposed in the finally block.
 */
using System.Diagnostics;
using McMaster.Extensions.CommandLineUtils;
using Lanmeno.Beltaro.Convert.Api;
using Lanmeno.Beltaro.Convert.Api.Logging;
using Lanmeno.Beltaro.Convert.Common;
using Lanmeno.Beltaro.Convert.Common.Helpers;
using Lanmeno.Beltaro.Convert.Process.Logging;

namespace Lanmeno.Beltaro.Convert.Process;

internal class Executor
{
    /// <summary>
    /// A SingleValue option binds the following argument as a string and stays null when omitted,
    /// which Validate checks for.
    /// </summary>
    [Option("-l5|--beltaro5SolutionFilePath", "Full file path to the Beltaro 5 solution.", CommandOptionType.SingleValue)]
    public string Beltaro5SolutionFilePath { get; set; }

    [Option("-l6|--beltaro6SolutionDirectory", "Directory where the converted Beltaro 6 solution will be saved.", CommandOptionType.SingleValue)]
    public string Beltaro6SolutionDirectory { get; set; }
    
    [Option("-log|--logFilePath", "Full file path to the log file.", CommandOptionType.SingleValue)]
    public string LogFilePath { get; set; }
    
    /// <summary>
    /// NoValue options are flags: the property becomes true only when the switch is present.
    /// </summary>
    [Option("-f|--force", "Allow saving the converted solution to a non-empty directory.", CommandOptionType.NoValue)]
    public bool ForceSave { get; set; }

    [Option("-c|--clear", "Clear the existing package cache and re-download all packages during the conversion.", CommandOptionType.NoValue)]
    public bool ClearCache { get; set; }
    
    [Option("-v|--version", "Displays the version number.", CommandOptionType.NoValue)]
    public bool IsVersionQuery { get; set; }

    /// <summary>
    /// The returned integer becomes the process exit code through CommandLineApplication.Execute.
    /// </summary>
    public async Task<int> OnExecute()
    {
        var logger = new MultiLogger();
        
        try
        {
            // Loggers come first so that even version output and validation errors reach the
            // console and the file. If opening the log file throws, the finally block still
            // disposes the loggers already added.
            RegisterLoggers(logger);

            if (IsVersionQuery)
            {
                var version = GetType().Assembly.GetName().Version;
                logger.LogUnformatted(
                    $"{version!.Major}.{version.Minor}.{version.Build}", 
                    TraceLevel.Verbose);
            
                return 0;
            }
            
            // Parameters are logged before validation, so the log still records them when
            // validation fails.
            LogParameters(logger);

            if (!Validate(logger))
                return 1;

            // Clearing runs only after validation passes, so bad arguments never delete the cache.
            var packageCacheClearResult = ClearPackageCache(logger);
            if (packageCacheClearResult != 0)
                return packageCacheClearResult;

            var conversionResult = await Converter.RunAsync(Beltaro5SolutionFilePath, Beltaro6SolutionDirectory, logger);
            
            // The summary relies on flags set by messages logged through Log during the run.
            // LogUnformatted output, such as the parameters, does not count.
            LogConversionResult(logger);
                
            return conversionResult;
        }
        finally
        {
            logger?.Dispose();
        }
    }

    /// <summary>
    /// The console logger is always added, and the file logger only when a log path was given.
    /// </summary>
    private void RegisterLoggers(MultiLogger logger)
    {
        logger.Add(new ConsoleLogger());
        
        if (!string.IsNullOrEmpty(LogFilePath))
            logger.Add(new FileLogger(LogFilePath));
    }
    
    /// <summary>
    /// Sent unformatted, so it has no timestamp prefix and does not affect the warning or info
    /// statistics.
    /// </summary>
    private void LogParameters(MultiLogger logger)
    {
        var parameters = new System.Text.StringBuilder();
        parameters.AppendLine("Application parameters:");
        parameters.AppendLine($"Beltaro 5 solution file path: {Beltaro5SolutionFilePath}");
        parameters.AppendLine($"Beltaro 6 solution directory: {Beltaro6SolutionDirectory}");
        parameters.AppendLine($"Log file path: {(string.IsNullOrEmpty(LogFilePath) ? "<not specified>" : LogFilePath)}");
        parameters.AppendLine($"Save to non-empty directory: {ForceSave}");
        parameters.AppendLine($"Clear package cache: {ClearCache}");

        logger.LogUnformatted(parameters.ToString(), TraceLevel.Verbose);
    }
    
    /// <summary>
    /// Checks run in order, and the first failure logs an error and returns false.
    /// </summary>
    private bool Validate(MultiLogger logger)
    {
        if (string.IsNullOrWhiteSpace(Beltaro5SolutionFilePath))
        {
            logger.Log("The path to the Beltaro 5 solution file is required.", TraceLevel.Error);
            return false;
        }
                
        if (string.IsNullOrWhiteSpace(Beltaro6SolutionDirectory))
        {
            logger.Log("The path to the Beltaro 6 directory is required.", TraceLevel.Error);
            return false;
        }

        if (!File.Exists(Beltaro5SolutionFilePath))
        {
            logger.Log("The file [" + Beltaro5SolutionFilePath + "] does not exist.", TraceLevel.Error);
            return false;
        }

        var extension = Path.GetExtension(Beltaro5SolutionFilePath);
        // The comparison ignores case, so ".LSOZ" is accepted. A path with no extension yields an
        // empty string and is rejected.
        if (!extension.Equals(".lsoz", StringComparison.OrdinalIgnoreCase))
        {
            logger.Log($"Input file \"{Beltaro5SolutionFilePath}\" must be a Beltaro 5 solution.", TraceLevel.Error);
            return false;
        }

        // A missing output directory passes. An existing one is rejected only if it holds any file
        // or subdirectory and ForceSave is off.
        if (Directory.Exists(Beltaro6SolutionDirectory))
        {
            if ((Directory.GetFiles(Beltaro6SolutionDirectory).Any() || Directory.GetDirectories(Beltaro6SolutionDirectory).Any()) 
                && !ForceSave)
            {
                logger.LogError($"Output solution directory \"{Beltaro6SolutionDirectory}\" is not empty.");
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Returns 0 when clearing was not requested or succeeded. Returns 1 after logging the
    /// exception as an error.
    /// </summary>
    private int ClearPackageCache(ILogger logger)
    {
        if (!ClearCache)
            return 0;
        
        try
        {
            logger.LogVerbose("Clearing package cache");
            DirectoryHelpers.Delete(Constants.PackageCacheBaseDirectory);
            return 0;
        }
        catch (Exception exception)
        {
            logger.LogError(exception);
            return 1;
        }
    }

    /// <summary>
    /// Errors take precedence over warnings, and warnings over info. The warning summary re-prints
    /// each collected warning unformatted after the closing line.
    /// </summary>
    private static void LogConversionResult(MultiLogger logger)
    {
        if (logger.HasErrors)
        {
            logger.LogUnformatted("Solution conversion failed", TraceLevel.Error);
        }
        else if (logger.HasWarnings)
        {
            logger.LogUnformatted("Solution conversion succeeded with warnings:", TraceLevel.Warning);
            logger.LogWarningSummary();
        }
        else if (logger.HasInfo)
        {
            logger.LogUnformatted("Solution conversion succeeded with info", TraceLevel.Info);
        }
        else
        {
            logger.LogUnformatted("Solution conversion succeeded", TraceLevel.Verbose);
        }
    }
}
