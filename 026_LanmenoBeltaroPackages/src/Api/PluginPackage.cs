/*
 * Describes one plugin package: its identity, dependencies, component type names and status flags.
 * Its helpers turn that data into the identities and search directories used when restoring
 * packages and when resolve paths are added or removed for packages in use.
 */
using NuGet.Packaging.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Packages.API
{
    public class PluginPackage
    {
        internal PluginPackage() { }
        public string Title { get; internal set; }
        public PackageIdentityResolver Plugin { get; internal set; }
        public PackageIdentityResolver[] Dependencies { get; internal set; }
        public string FileName { get; internal set; }
        public string[] FunctionTypeNames { get; internal set; }
        public string[] ServiceTypeNames { get; internal set; }
        public string[] TypeTypeNames { get; internal set; }
        public string TypeResolverTypeName { get; internal set; }
        /// <summary>
        /// A package is usable only when both flags are set, and LocalPackageManager refuses or
        /// skips packages that are not.
        /// </summary>
        public bool IsValid => SatisfiesPluginVersion && ContainsComponents;
        public bool SatisfiesPluginVersion { get; internal set; }
        public bool ContainsComponents { get; internal set; }
        public bool IsDebug { get; internal set; }
        public bool IsObsolete { get; internal set; }

        /// <summary>
        /// Lists the dependency identities first and the plugin's own identity last. RestoreAsync
        /// uses this list to find identities that are already restored.
        /// </summary>
        internal PackageIdentity[] GetIdentities()
        {
            return this.Dependencies.Select(d => d.Identity).Concat(Enumerable.Repeat(this.Plugin.Identity, 1)).ToArray();
        }

        internal string GetPluginSearchDirectory()
        {
            if (this.Plugin == null)
            {
                throw new Exception("Plugin cannot be null");
            }

            // Requires exactly one plugin resolve path. Zero, several or a null list all throw.
            if (this.Plugin?.ResolvePaths?.Count() != 1)
            {
                throw new Exception($"ResolvePaths for {this.Plugin.Identity} contains an invalid number of elements.");
            }

            return this.Plugin.ResolvePaths.First();
        }

        internal IEnumerable<string> GetDependenciesSearchDirectories()
        {
            // An empty dependency array yields no directories. Otherwise the resolve paths of
            // every dependency are flattened in order.
            if (this.Dependencies?.Any() == false)
            {
                return Enumerable.Empty<string>();
            }

            return this.Dependencies.SelectMany(d => d.ResolvePaths);
        }
    }
}
