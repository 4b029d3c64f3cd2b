using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Common.Sdk.Helpers;

namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// Manages logging throughout Studio.
    /// </summary>
    public sealed class LogManager
    {
        /// <summary>
        /// The format used for log file names, specifying the year, month and day (e.g. example_2020-02-22).
        /// </summary>
        public const string DateFormat = "_yyyy-MM-dd";

        /// <summary>
        /// The name of the serverlog log target.
        /// </summary>
        public const string ServerLogTargetName = "serverlog";

        /// <summary>
        /// The name of the hostlog log target.
        /// </summary>
        public const string HostLogTargetName = "hostlog";

        /// <summary>
        /// The name of the solutionlog log target.
        /// </summary>
        public const string SolutionLogTargetName = "solutionlog";
        
        /// <summary>
        /// Each entry spans several lines, with the timestamp in round-trip UTC form, for example
        /// 2020-02-22T10:15:30.1234567Z. The trailing newline plus the file target's own line
        /// ending leaves a blank line between entries.
        /// </summary>
        private const string DefaultLogLayout = "${level}: ${message}${newline}Logger=${logger}${newline}ProcessID=${processid}${newline}ThreadId=${threadid}${newline}DateTime=${date:format=o:universalTime=true}${newline}";
        
        private static LogManager instance = null;

        private LogManager() {}

        /// <summary>
        /// Gets the LogManager instance.
        /// </summary>
        /// <value>
        /// The LogManager instance.
        /// </value>
        public static LogManager Instance
        {
            get
            {
                return instance == null ? (instance = new LogManager()) : instance;
            }
        }

        private static LoggingConfiguration Configuration
        {
            get
            {
                // An empty configuration is created on demand, so targets and bindings can be
                // added without Initialize.
                if (NLog.LogManager.Configuration == null)
                    NLog.LogManager.Configuration = new LoggingConfiguration();

                return NLog.LogManager.Configuration;
            }
        }

        /// <summary>
        /// Initializes the logging system using either NLog.config if present in the application folder, or the default NLog.config included with the calling assembly.
        /// </summary>
        /// <param name="logFolderPath">The path of the folder where the log files should be placed.</param>
        public void Initialize(string logFolderPath) 
        {
            // Runs only once per process. Any existing configuration makes this a no-op, including
            // the empty one the Configuration property creates when a target is added or bound
            // before Initialize.
            if (NLog.LogManager.Configuration != null) return;

            try
            {
                // An NLog.config found locally takes precedence over the embedded default.
                var nlogConfigFilePath = FilePathHelpers.FindLocalFile("NLog.config");
                if (nlogConfigFilePath != null && File.Exists(nlogConfigFilePath))
                {
                    NLog.LogManager.Configuration = new XmlLoggingConfiguration(nlogConfigFilePath);
                    return;
                }

                // Load the default NLog.config
                var callingAssembly = System.Reflection.Assembly.GetCallingAssembly();
                // The resource name is the calling assembly's simple name plus
                // ".NLog.NLog.config". For example, assembly Foo looks up Foo.NLog.NLog.config.
                var nlogResourceName = callingAssembly.GetName().Name + ".NLog.NLog.config";
                using (var stream = callingAssembly.GetManifestResourceStream(nlogResourceName))
                using (var _reader = new StreamReader(stream))
                {
                    NLog.LogManager.Configuration = new XmlLoggingConfiguration(_reader, null);
                    stream.Position = 0;
                }
            }
            finally
            {
                // Runs on the early return from the local-file branch as well. The folder path is
                // set only when some configuration was actually loaded, for layouts that read
                // LogFolderPath from the global context.
                if (NLog.LogManager.Configuration != null)
                    GlobalDiagnosticsContext.Set("LogFolderPath", logFolderPath);
            }
        }

        /// <summary>
        /// Initializes a log target with the specified name that calls the specified
        /// action delegate, with the specified layout (a default is used if not specified).
        /// </summary>
        /// <param name="logTargetName">The name of the log target.</param>
        /// <param name="actionDelegate">The action to call.</param>
        /// <param name="logLayout">The format to use in outputting the log entry to its target.</param>
        /// <param name="logToDebugger">Indicates whether log entries are also written to the debugger output.</param>
        public void InitializeLogTarget(string logTargetName, Action<LogEventInfo> actionDelegate, string logLayout = null, bool logToDebugger = true)
        {
            InitializeLogTarget(logTargetName, new DelegateTarget(actionDelegate, logLayout ?? DefaultLogLayout), logToDebugger);
        }

        /// <summary>
        /// Initializes a log target with the specified name that writes to a text file at the specified path, with the specified layout (a default is used if not specified).
        /// </summary>
        /// <param name="logTargetName">The name of the log target.</param>
        /// <param name="filePath">The log file path.</param>
        /// <param name="keepFileOpen">Indicates whether to keep the log files open instead of opening and closing it on each logging event.</param>
        /// <param name="logLayout">The format to use in outputting the log entry to its target.</param>
        /// <param name="logToDebugger">Indicates whether log entries are also written to the debugger output.</param>
        public void InitializeLogTarget(string logTargetName, string filePath, bool keepFileOpen = true, string logLayout = null, bool logToDebugger = true)
        {
            var target = new FileTarget()
            {
                FileName = filePath,
                Layout = logLayout ?? DefaultLogLayout,
                KeepFileOpen = keepFileOpen,
            };
            InitializeLogTarget(logTargetName, target, logToDebugger);
        }

        private void InitializeLogTarget(string logTargetName, Target target, bool logToDebugger = true)
        {
            // With logToDebugger, each entry is written to both the debugger and the given target.
            Configuration.AddTarget(logTargetName,
                // Include debugger output
                logToDebugger ? new SplitGroupTarget(new DebuggerTarget(), target) : target);
        }

        /// <summary>
        /// Removes the log target with the specified name. All existing logger bindings are also removed.
        /// </summary>
        /// <param name="logTargetName">The name of the log target.</param>
        public void RemoveLogTarget(string logTargetName)
        {
            // RemoveAllTargetBindings finds the target by name, so it must run while the target is
            // still registered.
            RemoveAllTargetBindings(logTargetName);
            Configuration.RemoveTarget(logTargetName);
        }

        /// <summary>
        /// Gets a StreamReader for the log file corresponding to the specified log target and date. The caller is responsible for disposing it.
        /// </summary>
        /// <param name="logTargetName">The name of the log target.</param>
        /// <param name="logDate">The date of the log file.</param>
        /// <returns>A StreamReader for the log file corresponding to the specified log target and date.</returns>
        public StreamReader GetLogReader(string logTargetName, DateTime logDate) 
        {
            var logFilePath = GetLogFilePath(logTargetName, logDate);
            // A missing file yields an empty reader rather than an exception, so a day with no
            // entries reads as empty.
            if (!File.Exists(logFilePath))
                return StreamReader.Null;

            // FileShare.ReadWrite allows reading while a FileTarget with keepFileOpen still holds
            // the file open for writing.
            return new StreamReader(new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        /// <summary>
        /// Gets the path of the log file corresponding to the specified log target and date.
        /// </summary>
        /// <param name="logTargetName">The name of the log target.</param>
        /// <param name="logDate">The date of the log file.</param>
        /// <returns>The path of the log file corresponding to the specified log target and date.</returns>
        public string GetLogFilePath(string logTargetName, DateTime logDate)
        {
            var logTarget = Configuration.FindTargetByName(logTargetName);
            if (logTarget is SplitGroupTarget splitTarget)
                logTarget = splitTarget.Targets.OfType<FileTarget>().FirstOrDefault() ?? logTarget;
            if (logTarget is FileTarget fileTarget)
            {
                // Rendering with an event stamped logDate makes date renderers in the file name
                // resolve to that day. For example, a name built with DateFormat gives
                // example_2020-02-22 for 22 Feb 2020.
                return fileTarget.FileName.Render(new NLog.LogEventInfo { TimeStamp = logDate });
            }
            else
            {
                // Only a FileTarget yields a path, either registered directly or wrapped in the
                // SplitGroupTarget used for logToDebugger.
                throw new Exception(logTarget == null ? $"Log target named {logTargetName} not found." : $"Log target {logTargetName} of inappropriate type.");
            }
        }

        /// <summary>
        /// Gets a logger with the specified name.
        /// </summary>
        /// <param name="loggerName">The logger name.</param>
        public Logger GetLogger(string loggerName)
        {
            return new Logger(NLog.LogManager.GetLogger(loggerName));
        }

        /// <summary>
        /// Gets a logger named after the class that this method is called from (not as a static method).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Logger GetCurrentClassLogger()
        {
            // NoInlining keeps this method as its own stack frame, so the walk in GetClassFullName
            // starts from a known depth.
            return GetLogger(GetClassFullName());
        }

        /// <summary>
        /// Binds log entries with the specified logger name pattern to the log target with the specified name.
        /// The log entries must be of greater or equal severity as the specified log level.
        /// See the NLog LogManager documentation for information on the logger name patterns.
        /// </summary>
        /// <param name="loggerNamePattern">The logger name pattern.</param>
        /// <param name="logTargetName">The name of the log target.</param>
        /// <param name="logLevel">The minimum log level.</param>
        public void BindLogger(string loggerNamePattern, string logTargetName, LogLevel logLevel)
        {
            var logTarget = Configuration.FindTargetByName(logTargetName);
            if (logTarget != null)
            {
                // Dropping the existing rule for this pattern and target first makes rebinding
                // replace the level instead of adding a second rule. Binding with LogLevel.Off
                // therefore just unbinds.
                RemoveLoggerBinding(loggerNamePattern, logTarget);
                if (logLevel != LogLevel.Off)
                    Configuration.LoggingRules.Add(new LoggingRule(loggerNamePattern, ToNLogLogLevel(logLevel), logTarget));
                // Loggers already handed out keep their old routing until existing loggers are
                // reconfigured.
                NLog.LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Removes all logger bindings for the log target with the specified name.
        /// </summary>
        /// <param name="logTargetName">The name of the log target.</param>
        public void RemoveAllTargetBindings(string logTargetName)
        {
            var logTarget = Configuration.FindTargetByName(logTargetName);
            // Walking backwards keeps RemoveAt from shifting indices that are still to be visited.
            for (int i = Configuration.LoggingRules.Count - 1; i >= 0; i--)
            {
                // The target is taken out of each rule that holds it; a rule left with no targets
                // is removed.
                if (Configuration.LoggingRules[i].Targets.Remove(logTarget) && Configuration.LoggingRules[i].Targets.Count == 0)
                    Configuration.LoggingRules.RemoveAt(i);
            }
            NLog.LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Removes all logger bindings with the specified logger name pattern.
        /// </summary>
        /// <param name="loggerNamePattern">The logger name pattern.</param>
        public void RemoveAllLoggerBindings(string loggerNamePattern)
        {
            for (int i = Configuration.LoggingRules.Count - 1; i >= 0; i--)
            {
                if (Configuration.LoggingRules[i].LoggerNamePattern == loggerNamePattern)
                    Configuration.LoggingRules.RemoveAt(i);
            }
            NLog.LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Removes a logger binding. That is, stop binding all log entries with the specified logger name
        /// pattern to the log target with the specified name.
        /// </summary>
        /// <param name="loggerNamePattern">The logger name pattern.</param>
        /// <param name="logTargetName">The name of the log target.</param>
        public void RemoveLoggerBinding(string loggerNamePattern, string logTargetName)
        {
            var logTarget = Configuration.FindTargetByName(logTargetName);
            if (logTarget != null)
            {
                RemoveLoggerBinding(loggerNamePattern, logTarget);
            }
        }
        private void RemoveLoggerBinding(string loggerNamePattern, Target target)
        {
            for (int i = 0; i < Configuration.LoggingRules.Count; i++)
            {
                // Only the first match is removed. BindLogger keeps at most one rule per pattern
                // and target, because it removes before adding.
                if (Configuration.LoggingRules[i].LoggerNamePattern == loggerNamePattern && Configuration.LoggingRules[i].Targets.Remove(target))
                {
                    if (Configuration.LoggingRules[i].Targets.Count == 0)
                        Configuration.LoggingRules.RemoveAt(i);
                    NLog.LogManager.ReconfigExistingLoggers();
                    return;
                }
            }
        }

        private string GetClassFullName()
        {
            // Make sure we're not getting the name of a helper method in this class or an extensions class
            Type classType = null;
            var stackTrace = new System.Diagnostics.StackTrace();
            var frameIndex = 1;
            // Starting at frame 1 (this method's caller), walk outward past frames with no
            // declaring type, frames from mscorlib.dll, and any type in this class's namespace.
            // The first type left names the logger, so helpers in this namespace never become the
            // logger name.
            while (classType == null || classType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase) || classType.Namespace == GetType().Namespace)
            {
                classType = stackTrace.GetFrame(frameIndex).GetMethod().DeclaringType;
                frameIndex++;
            }
            return classType.FullName;
        }

        /// <summary>
        /// Values outside the enum throw. Off maps across, but BindLogger never creates a rule at
        /// that level.
        /// </summary>
        internal static NLog.LogLevel ToNLogLogLevel(Sdk.Logging.LogLevel logLevel) 
        {
            return logLevel switch
            {
                Sdk.Logging.LogLevel.Off => NLog.LogLevel.Off,
                Sdk.Logging.LogLevel.Trace => NLog.LogLevel.Trace,
                Sdk.Logging.LogLevel.Information => NLog.LogLevel.Info,
                Sdk.Logging.LogLevel.Warning => NLog.LogLevel.Warn,
                Sdk.Logging.LogLevel.Error => NLog.LogLevel.Error,
                Sdk.Logging.LogLevel.Fatal => NLog.LogLevel.Fatal,
                _ => throw new Exception("Unknown LogLevel: " + logLevel.ToString()),
            };
        }
    }
}
