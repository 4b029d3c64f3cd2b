/*
 * Holds process-wide NuGet configuration, built lazily on first use. It keeps the machine-wide
 * settings, the default settings loaded on top of them, and the list of v3 resource providers that
 * repositories are created with.
 */
using NuGet.Configuration;
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    internal static class NugetSettings
    {
        private static readonly Lazy<IMachineWideSettings> machineWideSettings = new Lazy<IMachineWideSettings>(() => new MachineWideSettings());
        /// <summary>
        /// A null root and config file name leave the lookup to NuGet's defaults; reading this also
        /// forces the machine-wide settings to load.
        /// </summary>
        private static readonly Lazy<ISettings> defaultSettings = new Lazy<ISettings>(() => Settings.LoadDefaultSettings(null, null, MachineWideSettings));
        /// <summary>
        /// Only the core v3 providers are registered, so repositories built with this list speak
        /// the v3 protocol alone.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<Lazy<INuGetResourceProvider>>> resourceProviders = new Lazy<IReadOnlyList<Lazy<INuGetResourceProvider>>>(() =>
        {
            var providers = new List<Lazy<INuGetResourceProvider>>();

            // Add v3 API support
            providers.AddRange(Repository.Provider.GetCoreV3());

            return providers;
        });

        public static IMachineWideSettings MachineWideSettings => machineWideSettings.Value;

        public static ISettings DefaultSettings => defaultSettings.Value;

        public static IReadOnlyList<Lazy<INuGetResourceProvider>> ResourceProviders => resourceProviders.Value;
    }
}
