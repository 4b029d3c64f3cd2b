/*
 * Declares hooks that report when plugin install, update and remove operations start, succeed or
 * fail; success and error hooks also receive the elapsed time, and error hooks also receive the
 * exception.
 */
using System;

namespace Lanmeno.Beltaro.Packages.API.Analytics
{
    public interface IPluginAnalytics
    {
        void PluginInstallStarted(string pluginId);

        void PluginInstallSuccess(string pluginId, TimeSpan elapsedTime);

        /// <summary>
        /// Errors carry the elapsed time as well, so failed operations can be timed like successful
        /// ones.
        /// </summary>
        void PluginInstallError(string pluginId, Exception error, TimeSpan elapsedTime);

        void PluginUpdateStarted(string pluginId);

        void PluginUpdateSuccess(string pluginId, TimeSpan elapsedTime);

        void PluginUpdateError(string pluginId, Exception error, TimeSpan elapsedTime);

        void PluginRemoveStarted(string pluginId);

        void PluginRemoveSuccess(string pluginId, TimeSpan elapsedTime);

        void PluginRemoveError(string pluginId, Exception error, TimeSpan elapsedTime);
    }
}
