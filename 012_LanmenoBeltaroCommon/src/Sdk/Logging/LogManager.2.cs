/*
 * Wraps NLog's global configuration so callers can register named targets, bind logger name
 * patterns to them at a chosen level, and later remove them. Every operation works on the shared
 * NLog.LogManager.Configuration, which the private Configuration property creates if it does not
 * exist yet. After each change to the logging rules, NLog.LogManager.ReconfigExistingLoggers is
 * called so that loggers already handed out pick up the new rules. Targets receive nothing until
 * BindLogger adds a rule for them. File-backed targets can be read back through GetLogFilePath and
 * GetLogReader.
 */
namespace Lanmeno.Beltaro.Common.SDK.Logging
{
	using NLog;
	using NLog.Config;
	using NLog.Targets;
	using NLog.Targets.Wrappers;
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Xml;
	using Lanmeno.Beltaro.Common.SDK.Helpers;

	public class LogManager
	{
		public const string DateFormat = "_yyyy-MM-dd";

		public const string ServerLogTargetName = "serverlog";

		public const string HostLogTargetName = "hostlog";

		public const string SolutionLogTargetName = "solutionlog";

		/// <summary>
		/// This layout is used whenever a caller passes no logLayout. Each entry spans several
		/// lines: the level and message, then one Key=value line each for the logger, process,
		/// thread and UTC round-trip timestamp, followed by a trailing newline.
		/// </summary>
		private const string DefaultLogLayout = "${level}: ${message}" +
												"${newline}Logger=${logger}" +
												"${newline}ProcessID=${processid}" +
												"${newline}ThreadId=${threadid}" +
												"${newline}DateTime=${date:format=o:universalTime=true}" +
												"${newline}";

		#region Singleton Members

		private static LogManager instance;

		private LogManager() { }

		public static LogManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LogManager();
				}

				return instance;
			}
		}

		#endregion

		#region Static Members

		/// <summary>
		/// Reading this property assigns an empty configuration to NLog when none exists. Because
		/// Initialize returns early once a configuration exists, calling any target or binding
		/// method before Initialize turns Initialize into a no-op, and LogFolderPath is then never
		/// set.
		/// </summary>
		private static LoggingConfiguration Configuration => NLog.LogManager.Configuration ?? (NLog.LogManager.Configuration = new LoggingConfiguration());

		#endregion

		#region Methods

		public void Initialize(string logFolderPath)
		{
			// An existing configuration is kept as it is, so this method has no effect after the
			// first successful call.
			if (NLog.LogManager.Configuration != null)
			{
				return;
			}

			try
			{
				// First, try to look-up an NLog configuration file
				var filePath = FilePathHelpers.FindLocalFile("NLog.config");

				if (filePath != null && File.Exists(filePath))
				{
					NLog.LogManager.Configuration = new XmlLoggingConfiguration(filePath);
				}
				else
				{
					// Second, try embedded config
					var assembly = System.Reflection.Assembly.GetCallingAssembly();
					// The resource name is based on the namespace of the entry point's declaring
					// type; for a namespace App it becomes App.NLog.NLog.config.
					var resourceName = $"{assembly.EntryPoint.DeclaringType.Namespace}.NLog.NLog.config";

					using (var stream = assembly.GetManifestResourceStream(resourceName))
					using (var reader = XmlReader.Create(stream))
					using (var streamReader = new StreamReader(stream))
					{
						NLog.LogManager.Configuration = new XmlLoggingConfiguration(reader, null);
						stream.Position = 0;
					}
				}
			}
			finally
			{
				// There is no catch, so a load failure still propagates to the caller. The
				// LogFolderPath global diagnostics value is set only when a configuration was
				// actually assigned, so configuration layouts can refer to it through
				// ${gdc:item=LogFolderPath}.
				if (NLog.LogManager.Configuration != null)
				{
					GlobalDiagnosticsContext.Set("LogFolderPath", logFolderPath);
				}
			}
		}

		public void InitializeLogTarget(string logTargetName, Action<string> actionDelegate, string logLayout = null, bool logToDebugger = true)
		{
			InitializeLogTarget(logTargetName, new DelegateTarget(actionDelegate, logLayout ?? DefaultLogLayout), logToDebugger);
		}

		public void InitializeLogTarget(string logTargetName, string filePath, bool keepFileOpen = true, string logLayout = null, bool logToDebugger = true)
		{
			var target = new FileTarget() { FileName = filePath, Layout = logLayout ?? DefaultLogLayout, KeepFileOpen = keepFileOpen };

			InitializeLogTarget(logTargetName, target, logToDebugger);
		}

		private void InitializeLogTarget(string logTargetName, NLog.Targets.Target target, bool logToDebugger = true)
		{
			// With logToDebugger set, the name refers to a SplitGroupTarget that sends every event
			// to both a DebuggerTarget and the given target.
			Configuration.AddTarget(logTargetName, logToDebugger ? new SplitGroupTarget(new DebuggerTarget(), target) : target);
		}

		public void RemoveLogTarget(string logTargetName)
		{
			// Rules that point at the target are removed before the target itself is removed.
			RemoveAllTargetBindings(logTargetName);

			Configuration.RemoveTarget(logTargetName);
		}

		public StreamReader GetLogReader(string logTargetName, DateTime logDate)
		{
			var logFilePath = GetLogFilePath(logTargetName, logDate);

			if (!File.Exists(logFilePath))
			{
				// A missing file yields an empty reader rather than an exception.
				return StreamReader.Null;
			}
			else
			{
				// FileShare.ReadWrite lets the file be read while a file target with KeepFileOpen
				// still has it open for writing. The caller owns the returned reader and must
				// dispose it.
				return new StreamReader(new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			}
		}

		public string GetLogFilePath(string logTargetName, DateTime logDate)
		{
			var target = Configuration.FindTargetByName(logTargetName);

			// A name registered with logToDebugger refers to a split group; its file target is used.
			if (target is SplitGroupTarget)
			{
				target = ((SplitGroupTarget)target).Targets.OfType<FileTarget>().FirstOrDefault() ?? target;
			}

			if (target is FileTarget)
			{
				// The FileName layout is rendered for an event stamped with logDate, so a
				// date-based file name gives the path for that day's file.
				return ((FileTarget)target).FileName.Render(new LogEventInfo() { TimeStamp = logDate });
			}
			else
			{
				// The method throws both when the name is unknown and when the name resolves to a
				// target that is not file-based, such as a delegate target.
				throw new Exception((target == null ? $"Log target named {logTargetName} not found." : $"Log target {logTargetName} of inappropriate type."));
			}
		}

		public Logger GetLogger(string loggerName)
		{
			return new Logger(NLog.LogManager.GetLogger(loggerName));
		}

		/// <summary>
		/// NoInlining keeps this method as a real stack frame, which GetClassFullName relies on
		/// when it walks the stack to find the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Logger GetCurrentClassLogger()
		{
			return GetLogger(GetClassFullName());
		}

		public void BindLogger(string loggerNamePattern, string logTargetName, LogLevel logLevel)
		{
			// An unknown target name is ignored without any error.
			var target = Configuration.FindTargetByName(logTargetName);

			if (target != null)
			{
				// Any earlier binding of the same pattern to this target is removed first, so a
				// call replaces the binding's level instead of adding a second rule. LogLevel.Off
				// therefore acts as a pure unbind.
				RemoveLoggerBinding(loggerNamePattern, target);

				if (logLevel != LogLevel.Off)
				{
					Configuration.LoggingRules.Add(new LoggingRule(loggerNamePattern, ToNLogLogLevel(logLevel), target));
				}

				NLog.LogManager.ReconfigExistingLoggers();
			}
		}

		public void RemoveAllTargetBindings(string logTargetName)
		{
			var target = Configuration.FindTargetByName(logTargetName);

			// The loop runs backwards so that RemoveAt does not shift rules that have not been
			// visited yet.
			for (int i = Configuration.LoggingRules.Count - 1; i >= 0; i--)
			{
				// The target is taken out of each rule; a rule left with no targets is removed.
				if (Configuration.LoggingRules[i].Targets.Remove(target) && Configuration.LoggingRules[i].Targets.Count == 0)
				{
					Configuration.LoggingRules.RemoveAt(i);
				}
			}

			NLog.LogManager.ReconfigExistingLoggers();
		}

		public void RemoveAllLoggerBindings(string loggerNamePattern)
		{
			for (int i = Configuration.LoggingRules.Count - 1; i >= 0; i--)
			{
				// The pattern is compared as an exact string, not matched as a wildcard, so a rule
				// for "App.*" is removed only by passing "App.*".
				if (Configuration.LoggingRules[i].LoggerNamePattern == loggerNamePattern)
				{
					Configuration.LoggingRules.RemoveAt(i);
				}
			}

			NLog.LogManager.ReconfigExistingLoggers();
		}

		public void RemoveLoggerBinding(string loggerNamePattern, string logTargetName)
		{
			var target = Configuration.FindTargetByName(logTargetName);

			if (target != null)
			{
				RemoveLoggerBinding(loggerNamePattern, target);
			}
		}

		private void RemoveLoggerBinding(string loggerNamePattern, NLog.Targets.Target target)
		{
			for (int i = 0; i < Configuration.LoggingRules.Count; i++)
			{
				// Only the first rule with this pattern that contains the target is changed, and
				// the loop stops there. ReconfigExistingLoggers runs only when something was
				// actually removed.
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
			Type type = null;
			var stackTrace = new StackTrace();
			var frameIndex = 1;

			// Frame 0 is this method and frame 1 is GetCurrentClassLogger. Frames are skipped
			// while their declaring type is null, comes from mscorlib.dll, or lies in this class's
			// namespace, so the first type found is the external caller. A caller that is itself
			// in this namespace is skipped as well.
			while (type == null || type.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase) || type.Namespace == GetType().Namespace)
			{
				type = stackTrace.GetFrame(frameIndex).GetMethod().DeclaringType;
				frameIndex += 1;
			}

			return type.FullName;
		}

		internal static NLog.LogLevel ToNLogLogLevel(LogLevel logLevel)
		{
			// Any LogLevel value not listed below makes this method throw.
			switch (logLevel)
			{
				case LogLevel.Off:
					return NLog.LogLevel.Off;

				case LogLevel.Trace:
					return NLog.LogLevel.Trace;

				case LogLevel.Information:
					return NLog.LogLevel.Info;

				case LogLevel.Warning:
					return NLog.LogLevel.Warn;

				case LogLevel.Error:
					return NLog.LogLevel.Error;

				case LogLevel.Fatal:
					return NLog.LogLevel.Fatal;

				default:
					throw new Exception("Unknown LogLevel: " + logLevel.ToString());
			}
		}

		#endregion
	}
}
