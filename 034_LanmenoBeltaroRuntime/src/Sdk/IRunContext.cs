namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Common interface for <see cref="IProcessContext"/> and <see cref="IServiceContext"/>.
    /// </summary>
    public interface IRunContext
    {
        /// <summary>
        /// Shared by process and service contexts, so settings are read the same way in both.
        /// </summary>
        SettingValues SettingValues { get; }
    }
}
