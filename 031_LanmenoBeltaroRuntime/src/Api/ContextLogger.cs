using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Runtime.Api
{
    /// <summary>
    /// Represents the default implementation of a context logger.
    /// </summary>
    public class ContextLogger
    {
        /// <summary>
        /// The logger is looked up and bound by this name and the target's, so the instances of
        /// one target share one logger binding and the last SetLoggingLevel call wins.
        /// </summary>
        private const string LoggerName = "ContextLogger";
        private const int TopExecutionLevel = 1;

        /// <summary>
        /// Per-thread nesting depth, so concurrent executions on different threads do not disturb
        /// each other's level; it starts at 0 on each new thread.
        /// </summary>
        [ThreadStatic]
        private static int currentExecutionLevel;

        private readonly Logger logger;

        private readonly string logTargetName;

        private readonly IReadOnlyDictionary<string, string> serviceNameLookup;

        private readonly IReadOnlyDictionary<string, string> eventNameLookup;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextLogger"/> class.
        /// </summary>
        /// <param name="logTargetName">The target name for the logger to which the log actions are sent.</param>
        /// <param name="level">The debug level to use for logging.</param>
        /// <param name="serviceNameLookup">The lookup to resolve service ID to name.</param>
        /// <param name="eventNameLookup">The lookup to resolve event ID to name.</param>
        public ContextLogger(string logTargetName, LogLevel level,
                             IReadOnlyDictionary<string, string> serviceNameLookup,
                             IReadOnlyDictionary<string, string> eventNameLookup)
        {
            this.logger = LogManager.Instance.GetLogger(LoggerName + "." + logTargetName);

            this.logTargetName = logTargetName;

            SetLoggingLevel(level);

            this.serviceNameLookup = serviceNameLookup;
            this.eventNameLookup = eventNameLookup;
        }

        /// <summary>
        /// Sets the logging level to use when submitting messages to the log target.
        /// </summary>
        /// <param name="level">The log level to set.</param>
        public void SetLoggingLevel(LogLevel level)
        {
            // Rebinds the target's logger to the target at the given level, which also affects any
            // other ContextLogger of the same target.
            LogManager.Instance.BindLogger(LoggerName + "." + logTargetName, logTargetName, level);
        }

        /// <summary>
        /// Receives logging information of a process execution.
        /// </summary>
        /// <param name="logType">The type of the log item to submit.</param>
        /// <param name="id">The ID of the process executed.</param>
        /// <param name="fullName">The full name of the process executed, in format <code>SolutionName:RelativePath</code>.</param>
        /// <param name="data">The log data passed.</param>
        public void ProcessLog(ProcessLogType logType, string id, string fullName, object data)
        {
            // The process ID is not logged; entries are keyed by full name only.
            LogTraceItem(logType, fullName, data);
        }

        /// <summary>
        /// Receives logging information of a service execution.
        /// </summary>
        /// <param name="logType">The type of the log item to submit.</param>
        /// <param name="id">The ID of the service or event executed.</param>
        /// <param name="data">The log data passed.</param>
        public void ServiceLog(ServiceLogType logType, string id, params object[] data)
        {
            LogTraceItem(logType, id, data);
        }

        /// <summary>
        /// Submits the specified log item to the log target.
        /// </summary>
        /// <param name="logType">The type of the log item to submit.</param>
        /// <param name="fullName">The full name of the process executed, in format <code>SolutionName:RelativePath</code>.</param>
        /// <param name="data">The log data to submit with the log item.</param>
        private void LogTraceItem(ProcessLogType logType, string fullName, object data)
        {
            switch (logType)
            {
                case ProcessLogType.ProcessStart:
                    // Start increments and finish decrements the depth; an unpaired start or
                    // finish leaves the depth off for later calls on the same thread.
                    currentExecutionLevel++;
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, fullName);
                    break;
                case ProcessLogType.ProcessEnd:
                    currentExecutionLevel--;
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, fullName);
                    break;
                case ProcessLogType.ProcessException:
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, fullName);
                    break;
                case ProcessLogType.ProcessReturning:
                    // The returned data is logged at Information only for the outermost execution,
                    // where the depth is exactly 1; nested outputs are dropped.
                    if (currentExecutionLevel == TopExecutionLevel)
                    {
                        logger.Log(LogLevel.Information, "{0}, {1}, {2}", logType, fullName, data);
                    }
                    break;
                case ProcessLogType.ProcessInputCreated:
                case ProcessLogType.StatementStart:
                case ProcessLogType.StatementEnd:
                case ProcessLogType.SectionStart:
                case ProcessLogType.SectionEnd:
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, fullName);
                    break;
                default:
                    // Any process log type without a case fails loudly instead of being ignored.
                    throw new Exception($"Unknown process log type [{logType}] specified.");
            }
        }

        /// <summary>
        /// Submits the specified log item to the log target.
        /// </summary>
        /// <param name="logType">The type of the log item to submit.</param>
        /// <param name="id">The ID of the service or event executed.</param>
        /// <param name="data">The log data to submit with the log item.</param>
        private void LogTraceItem(ServiceLogType logType, string id, object[] data)
        {
            switch (logType)
            {
                case ServiceLogType.ServiceStart:
                case ServiceLogType.ServiceStarted:
                case ServiceLogType.ServiceStop:
                case ServiceLogType.ServiceStopped:
                    // Indexer lookup throws KeyNotFoundException if the service ID is missing from
                    // the lookup.
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, serviceNameLookup[id]);
                    break;
                case ServiceLogType.ServiceException:
                    // A null data array logs an empty string; a null element inside the array
                    // logs as an empty item.
                    logger.Log(LogLevel.Information, "{0}, {1}, {2}", logType, serviceNameLookup[id], data == null ? string.Empty : string.Join(", ", data.Select(d => d?.ToString())));
                    break;
                case ServiceLogType.EventRejected:
                case ServiceLogType.EventException:
                    // Unlike the other event cases, rejections and errors fall back to the raw ID
                    // when the event name is unknown.
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, eventNameLookup.TryGetValue(id, out string evName) ? evName : id);
                    break;
                case ServiceLogType.EventStart:
                    // Event start and end share the same per-thread depth as process start and
                    // end, so mixing the two must still pair up.
                    currentExecutionLevel++;
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, eventNameLookup[id]);
                    break;
                case ServiceLogType.EventEnd:
                    currentExecutionLevel--;
                    logger.Log(LogLevel.Trace, "{0}, {1}", logType, eventNameLookup[id]);
                    break;
                case ServiceLogType.EventFired:
                    // Event data is always logged at Information regardless of nesting depth, unlike
                    // process data output.
                    logger.Log(LogLevel.Information, "{0}, {1}, {2}", logType, eventNameLookup[id], data == null ? string.Empty : string.Join(", ", data.Select(d => d?.ToString())));
                    break;
                default:
                    throw new Exception($"Unknown service log type [{logType}] specified.");
            }
        }
    }
}
