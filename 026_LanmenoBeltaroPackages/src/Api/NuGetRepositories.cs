/*
 * Shares NuGet settings and resource providers across all instances and gives each instance its
 * own plugin source repository. The static members are built lazily, so machine-wide and default
 * configuration is read only when first used. Each instance wraps its plugin update repository
 * string in a source repository when that repository is first requested.
 */
using NuGet.Configuration;
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Packages.API;
using Repository = NuGet.Protocol.Core.Types.Repository;

namespace Lanmeno.Beltaro.Packages.API
{
    /// <summary>
    /// Manages sources, caches, providers, and repositories
    /// </summary>
    internal class NuGetRepositories
    {
        /// <summary>
        /// The three static fields are set once in the static constructor and evaluated on first
        /// access.
        /// </summary>
        private static readonly Lazy<IMachineWideSettings> machineWideSettings;
        private static readonly Lazy<ISettings> defaultSettings;
        private static readonly Lazy<IReadOnlyList<Lazy<INuGetResourceProvider>>> resourceProviders;
        private readonly string pluginUpdateRepository;
        /// <summary>
        /// Created once per instance, the first time PluginRepository is read.
        /// </summary>
        private readonly Lazy<SourceRepository> pluginRepository;

        public static IMachineWideSettings MachineWideSettings => machineWideSettings.Value;
        public static ISettings DefaultSettings => defaultSettings.Value;
        /// <summary>
        /// Each of these package source properties returns a new PackageSource on every read.
        /// </summary>
        public PackageSource PluginPackageSource => new PackageSource(pluginUpdateRepository);
        public PackageSource BeltaroPluginPackageSource => new PackageSource(WebResources.PluginReleaseNuGetURL);
        public PackageSource NuGetPackageSource => new PackageSource(WebResources.PublicNuGetURL);
        public PackageSource LanmenoSharedPackageSource => new PackageSource(WebResources.LanmenoSharedNugetURL);
        public SourceRepository PluginRepository => pluginRepository.Value;

        public NuGetRepositories(string pluginUpdateRepository)
        {
            this.pluginUpdateRepository = pluginUpdateRepository;
            this.pluginRepository = new Lazy<SourceRepository>(() => new SourceRepository(this.PluginPackageSource, resourceProviders.Value));
        }

        static NuGetRepositories()
        {
            machineWideSettings = new Lazy<IMachineWideSettings>(() => new MachineWideSettings());
            // Loads default NuGet settings with no root or config file, layered over the
            // machine-wide settings above.
            defaultSettings = new Lazy<ISettings>(() => Settings.LoadDefaultSettings(null, null, MachineWideSettings));
            resourceProviders = new Lazy<IReadOnlyList<Lazy<INuGetResourceProvider>>>(() =>
            {
                var providers = new List<Lazy<INuGetResourceProvider>>();
                // Only the core V3 providers are registered, and every plugin repository uses this
                // same list.
                providers.AddRange(Repository.Provider.GetCoreV3());
                return providers;
            });
        }
    }
}
