/*
 * Captures the identity, authors, title, description, tags and dependency groups of package search
 * metadata in a form that round-trips through .NET runtime serialization. GetObjectData writes
 * these values under fixed keys and the private constructor reads the same keys back, so the two
 * must change together. Identity and dependency groups are written as nested serializable classes
 * that reduce NuGet objects to strings, and their explicit conversion operators rebuild the NuGet
 * objects on load. Every other interface member throws NotImplementedException, so code using a
 * copy must stay within the captured members.
 */
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Packages.API.Server
{
    [Serializable]
    internal class SerializablePackageSearchMetadata : IPackageSearchMetadata, ISerializable
    {
        /// <summary>
        /// Takes the source values by reference. DependencySets keeps the source's enumerable as it
        /// is, and that enumerable is only walked when GetObjectData runs.
        /// </summary>
        public SerializablePackageSearchMetadata(IPackageSearchMetadata existingPackage)
        {
            Authors = existingPackage.Authors;
            DependencySets = existingPackage.DependencySets;
            Description = existingPackage.Description;
            Identity = existingPackage.Identity;
            Tags = existingPackage.Tags;
            Title = existingPackage.Title;
        }

        /// <summary>
        /// This is the deserialization constructor. SerializationInfo throws SerializationException
        /// when a key written by GetObjectData is absent, and Identity and DependencySets are
        /// restored through the load helpers.
        /// </summary>
        private SerializablePackageSearchMetadata(SerializationInfo info, StreamingContext context)
        {
            Authors = info.GetString("Authors");
            LoadDependencySets(info);
            Description = info.GetString("Description");
            LoadIdentity(info);
            Tags = info.GetString("Tags");
            Title = info.GetString("Title");
        }

        public string Authors { get; }
        /// <summary>
        /// Private setters are needed because LoadDependencySets and LoadIdentity assign these
        /// properties outside the constructor body.
        /// </summary>
        public IEnumerable<PackageDependencyGroup> DependencySets { get; private set; }
        public string Description { get; }
        public PackageIdentity Identity { get; private set; }
        public string Tags { get; }
        public string Title { get; }

        /// <summary>
        /// These values are not captured from the source package, so reading any of them throws.
        /// </summary>
        public long? DownloadCount { get => throw new NotImplementedException(); }
        public Uri IconUrl { get => throw new NotImplementedException(); }
        public bool IsListed { get => throw new NotImplementedException(); }
        public LicenseMetadata LicenseMetadata { get => throw new NotImplementedException(); }
        public Uri LicenseUrl { get => throw new NotImplementedException(); }
        public string Owners { get => throw new NotImplementedException(); }
        public Uri PackageDetailsUrl { get => throw new NotImplementedException(); }
        public bool PrefixReserved { get => throw new NotImplementedException(); }
        public Uri ProjectUrl { get => throw new NotImplementedException(); }
        public Uri ReportAbuseUrl { get => throw new NotImplementedException(); }
        public DateTimeOffset? Published { get => throw new NotImplementedException(); }
        public bool RequireLicenseAcceptance { get => throw new NotImplementedException(); }
        public string Summary { get => throw new NotImplementedException(); }
        public IEnumerable<PackageVulnerabilityMetadata> Vulnerabilities { get => throw new NotImplementedException(); }

        public Task<PackageDeprecationMetadata> GetDeprecationMetadataAsync() { throw new NotImplementedException(); }
        public Task<IEnumerable<NuGet.Protocol.Core.Types.VersionInfo>> GetVersionsAsync() { throw new NotImplementedException(); }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Authors", Authors);
            // Requires non-null DependencySets and Identity: Select throws on a null
            // DependencySets, and the identity wrapper dereferences Identity and its Version.
            SaveDependencySets(info);
            info.AddValue("Description", Description);
            SaveIdentity(info);
            info.AddValue("Tags", Tags);
            info.AddValue("Title", Title);
        }

        private void LoadIdentity(SerializationInfo info)
        {
            // The stored object is first cast to the wrapper type, and then the explicit operator
            // builds a new PackageIdentity from its strings.
            Identity = (PackageIdentity)(SerializablePackageIdentity)info.GetValue("Identity", typeof(SerializablePackageIdentity));
        }

        private void SaveIdentity(SerializationInfo info)
        {
            info.AddValue("Identity", new SerializablePackageIdentity(Identity));
        }

        private void LoadDependencySets(SerializationInfo info)
        {
            var serializablePackageDependencyGroups = (List<SerializablePackageDependencyGroup>)info.GetValue("DependencySets", typeof(List<SerializablePackageDependencyGroup>));
            // Each wrapper group is converted back, so the restored DependencySets is a concrete
            // list rather than the source's original enumerable.
            DependencySets = new List<PackageDependencyGroup>(serializablePackageDependencyGroups.Select(spdg => (PackageDependencyGroup)spdg));
        }

        private void SaveDependencySets(SerializationInfo info)
        {
            // Stored as a List so that the type handed back matches the exact type
            // LoadDependencySets requests.
            info.AddValue("DependencySets", DependencySets
                .Select(ds => new SerializablePackageDependencyGroup(ds))
                .ToList());
        }

        /// <summary>
        /// Keeps a package identity as its Id and version text. The conversion back parses that
        /// text with the NuGetVersion constructor, so a version that fails to parse makes loading
        /// throw.
        /// </summary>
        [Serializable]
        class SerializablePackageIdentity : ISerializable
        {
            public SerializablePackageIdentity(PackageIdentity packageIdentity)
            {
                Id = packageIdentity.Id;
                Version = packageIdentity.Version.ToString();
            }

            /// <summary>
            /// Reads back the Id and Version keys written by GetObjectData below.
            /// </summary>
            private SerializablePackageIdentity(SerializationInfo info, StreamingContext context)
            {
                Id = info.GetString("Id");
                Version = info.GetString("Version");
            }

            public string Id { get; }
            public string Version { get; }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Id", Id);
                info.AddValue("Version", Version);
            }

            public static explicit operator PackageIdentity(SerializablePackageIdentity serializablePackageIdentity)
            {
                return new PackageIdentity(serializablePackageIdentity.Id, new NuGetVersion(serializablePackageIdentity.Version));
            }
        }

        /// <summary>
        /// Keeps a dependency group as its target framework name plus a list of serializable
        /// dependencies, each serialized in turn under the Packages key.
        /// </summary>
        [Serializable]
        class SerializablePackageDependencyGroup : ISerializable
        {
            public SerializablePackageDependencyGroup(PackageDependencyGroup packageDependencyGroup)
            {
                // Stores the full framework name, for example ".NETFramework,Version=v4.7.2" for
                // net472, which NuGetFramework.Parse accepts when the group is rebuilt.
                TargetFramework = packageDependencyGroup.TargetFramework.DotNetFrameworkName;
                Packages = packageDependencyGroup
                    .Packages
                    .Select(p => new SerializablePackageDependency(p))
                    .ToList();
            }

            private SerializablePackageDependencyGroup(SerializationInfo info, StreamingContext context)
            {
                TargetFramework = info.GetString("TargetFramework");
                Packages = (List<SerializablePackageDependency>)info.GetValue("Packages", typeof(List<SerializablePackageDependency>));
            }

            public string TargetFramework { get; }
            public List<SerializablePackageDependency> Packages { get; }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("TargetFramework", TargetFramework);
                info.AddValue("Packages", Packages);
            }

            public static explicit operator PackageDependencyGroup(SerializablePackageDependencyGroup serializablePackageDependencyGroup)
            {
                return new PackageDependencyGroup(
                    NuGet.Frameworks.NuGetFramework.Parse(serializablePackageDependencyGroup.TargetFramework),
                    serializablePackageDependencyGroup.Packages.Select(p => (PackageDependency)p)
                );
            }
        }

        /// <summary>
        /// Keeps a single dependency as its Id and version-range text.
        /// </summary>
        [Serializable]
        class SerializablePackageDependency : ISerializable
        {
            public SerializablePackageDependency(PackageDependency packageDependency)
            {
                Id = packageDependency.Id;
                VersionRange = packageDependency.VersionRange.ToString();
            }

            private SerializablePackageDependency(SerializationInfo info, StreamingContext context)
            {
                Id = info.GetString("Id");
                VersionRange = info.GetString("VersionRange");
            }

            public string Id { get; }
            public string VersionRange { get; }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Id", Id);
                info.AddValue("VersionRange", VersionRange.ToString());
            }

            public static explicit operator PackageDependency(SerializablePackageDependency serializablePackageDependency)
            {
                // Range text that VersionRange.TryParse rejects does not make loading fail; the
                // dependency is rebuilt from its Id alone, with no range supplied.
                return NuGet.Versioning.VersionRange.TryParse(serializablePackageDependency.VersionRange, out var versionRange)
                    ? new PackageDependency(serializablePackageDependency.Id, versionRange)
                    : new PackageDependency(serializablePackageDependency.Id);
            }
        }
    }
}
