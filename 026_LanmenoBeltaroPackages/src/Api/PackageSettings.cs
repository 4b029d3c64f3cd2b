/*
 * Carries the install path, plugin version, optional debug package, and callbacks that add or
 * remove resolve paths and register redirects.
 */
using NuGet.Versioning;
using System;

namespace Lanmeno.Beltaro.Packages.API
{
    public class PackageSettings
    {
        public NuGetVersion BeltaroPluginVersion { get; set; }
        public string PackageInstallPath { get; set; }
        public DebugPackageSettings DebugPackage { get; set; }
        public Action<string[]> AddResolvePaths { get; set; }
        public Action<string[]> RemoveResolvePaths { get; set; }
        public Action<string, Version, Version> RegisterRedirect { get; set; }
    }
}
