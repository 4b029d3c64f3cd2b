namespace Lanmeno.Beltaro.Common.SDK.Logging
{
	using System;

	public class LogEntry
	{
		public LogEntry(string description, string logger, string processId, string threadId, DateTime dateTime, LogLevel level)
		{
			Description = description;
			Logger = logger;
			ProcessId = processId;
			ThreadId = threadId;
			// The time is converted to UTC and written in round-trip "o" format, matching the date
			// in the default log layout. Unspecified kinds are treated as local.
			DateTime = dateTime.ToUniversalTime().ToString("o");
			// "G" yields the enum member name.
			Level = level.ToString("G");
		}

		/// <summary>
		/// Description of the log.
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// Class name of the logger.
		/// </summary>
		public string Logger { get; private set; }

		/// <summary>
		/// ProcessId of the logging process.
		/// </summary>
		public string ProcessId { get; private set; }

		/// <summary>
		/// ThreadId of the logging thread.
		/// </summary>
		public string ThreadId { get; private set; }

		/// <summary>
		/// DateTime the log was recorded.
		/// </summary>
		public string DateTime { get; private set; }

		/// <summary>
		/// Level of the log entry.
		/// </summary>
		public string Level { get; private set; }
	}
}
