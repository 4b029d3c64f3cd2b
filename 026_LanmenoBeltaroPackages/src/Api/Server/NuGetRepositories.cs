/*
 * Builds NuGet package sources and a lazily created repository for one Beltaro feed URI, using the
 * resource providers and settings shared through NugetSettings. The repository is created on first
 * use from the Beltaro source. GetPackageSources adds the public and shared feeds only when the
 * combined flag is false.
 */
using NuGet.Configuration;
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    internal class NuGetRepositories
    {
        private readonly Lazy<PackageSource> beltaroPackageSource;
        private readonly bool isCombinedPackageSource;
        private readonly Lazy<SourceRepository> beltaroRepository;

        public NuGetRepositories(string beltaroNuGetUri, bool isCombinedPackageSource)
        {
            // The source and the repository are each built once per instance on first access, and
            // the repository reuses the same lazy source.
            beltaroPackageSource = new Lazy<PackageSource>(() => new PackageSource(beltaroNuGetUri));
            this.isCombinedPackageSource = isCombinedPackageSource;
            beltaroRepository = new Lazy<SourceRepository>(() => new SourceRepository(BeltaroPackageSource, NugetSettings.ResourceProviders));
        }

        public SourceRepository BeltaroRepository => beltaroRepository.Value;

        private PackageSource BeltaroPackageSource => beltaroPackageSource.Value;

        /// <summary>
        /// These three create a new PackageSource on every access and read their URIs from
        /// WebResources each time.
        /// </summary>
        private PackageSource PublicNuGetPackageSource => new PackageSource(WebResources.PublicNuGetUri);

        private PackageSource BeltaroSharedPackageSource => new PackageSource(WebResources.BeltaroSharedNuGetUri);

        private PackageSource LanmenoSharedPackageSource => new PackageSource(WebResources.LanmenoSharedNuGetUri);

        /// <summary>
        /// Static pass-throughs to the process-wide values held by NugetSettings.
        /// </summary>
        public static IMachineWideSettings MachineWideSettings => NugetSettings.MachineWideSettings;

        public static ISettings DefaultSettings => NugetSettings.DefaultSettings;

        public IEnumerable<PackageSource> GetPackageSources()
        {
            // In combined mode the Beltaro source is expected to hold everything, so the public and
            // shared feeds are left out.
            if (!isCombinedPackageSource)
            {
                // Add all package sources
                return [BeltaroPackageSource, PublicNuGetPackageSource, BeltaroSharedPackageSource, LanmenoSharedPackageSource];
            }

            // Add only Beltaro package source when using combined mode
            return [BeltaroPackageSource];
        }
    }
}
