/*
 * Supplies NuGet's machine-wide settings. The config directory is located at construction, but the
 * settings load only on the first read of Settings and are reused after that.
 */
using NuGet.Common;
using NuGet.Configuration;
using System;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    /// <summary>
    /// Used to obtain machine-wide NuGet settings.
    /// </summary>
    internal class MachineWideSettings : IMachineWideSettings
    {
        private readonly Lazy<ISettings> settings;

        public MachineWideSettings()
        {
            string baseDirectory = NuGetEnvironment.GetFolderPath(NuGetFolderPath.MachineWideConfigDirectory);
            settings = new Lazy<ISettings>(() => NuGet.Configuration.Settings.LoadMachineWideSettings(
                baseDirectory, Array.Empty<string>()));
        }

        public ISettings Settings => settings.Value;
    }
}
