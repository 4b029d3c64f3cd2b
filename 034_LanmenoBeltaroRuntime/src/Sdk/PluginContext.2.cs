namespace Lanmeno.Beltaro.Runtime.SDK
{
    using Lanmeno.Beltaro.Common.Sdk.Logging;
    using Lanmeno.Beltaro.Plugin.Common;

    /// <summary>
    /// Base for plugin contexts; each context logs under a logger named by the prefix plus the
    /// component id.
    /// </summary>
    public abstract class PluginContext
    {
        // Logger name prefix for plugin loggers
        public const string LoggerNamePrefix = "plugin_";

        // Logger for plugin context loging
        private Logger logger;

        // Runtime integration context constructor
        public PluginContext(string componentId)
        {
            // For example, component id "abc" logs to "plugin_abc".
            logger = LogManager.Instance.GetLogger(LoggerNamePrefix + componentId);
        }

        // Logs a message in the current context
        public void Log(string message)
        {
            // All messages are written at Information level.
            logger.Log(LogLevel.Information, message);
        }
    }
}
