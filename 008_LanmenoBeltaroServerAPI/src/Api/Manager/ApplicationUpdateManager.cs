using System.IO;

namespace Lanmeno.Beltaro.Server.Api.Manager
{
    /// <summary>
    /// Where application update installs write their logs (the same folder as the previous
    /// generation's UpdateManager).
    /// </summary>
    public static class ApplicationUpdateManager
    {
        public static readonly string InstallLogPath = Path.Combine(Path.GetTempPath(), "BeltaroInstall", "Log");
    }
}
