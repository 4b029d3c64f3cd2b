namespace Lanmeno.Beltaro.Interfaces.Plugin.Runtime
{
    /// <summary>
    /// What a running function or service may use. Generated code logs through it.
    /// </summary>
    public interface IRunContext
    {
        /// <summary>
        /// Logs a message; with arguments, the message is a format string for them.
        /// </summary>
        void Log(string message, params object[] args);
    }
}
