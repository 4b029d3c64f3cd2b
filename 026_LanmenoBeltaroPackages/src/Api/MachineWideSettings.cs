using NuGet.Common;
using NuGet.Configuration;
using System;

namespace Lanmeno.Beltaro.Packages.API
{
    /// <summary>
    /// Helper class to load machine wide settings from the Nuget config
    /// </summary>
    internal class MachineWideSettings : IMachineWideSettings
    {
        private readonly Lazy<ISettings> settings;
        /// <summary>
        /// The folder is resolved now, but the config file is read only on first access.
        /// </summary>
        public MachineWideSettings()
        {
            var baseDirectory = NuGetEnvironment.GetFolderPath(NuGetFolderPath.MachineWideConfigDirectory);
            settings = new Lazy<ISettings>(() => NuGet.Configuration.Settings.LoadMachineWideSettings(baseDirectory));
        }

        public ISettings Settings => settings.Value;
    }
}
