namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// Determines which log messages should be recorded based on their severity.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// No logging.
        /// </summary>
        Off = 0,

        /// <summary>
        /// Trace level.
        /// </summary>
        Trace = 1,

        /// <summary>
        /// Information level.
        /// </summary>
        Information = 2,

        /// <summary>
        /// Warning level.
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Error level.
        /// </summary>
        Error = 4,

        /// <summary>
        /// Fatal level.
        /// </summary>
        Fatal = 5
    }
}
