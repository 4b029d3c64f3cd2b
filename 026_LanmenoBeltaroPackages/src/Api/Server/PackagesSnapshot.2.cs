/*
 * Records a set of packages together with the application version, the source URL and the time of
 * capture, and serializes them field by field.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Packages.API.Server
{
    [Serializable]
    class PackagesSnapshot : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// The set is stored as passed, so later changes to it by the caller show up in the
        /// snapshot.
        /// </summary>
        public PackagesSnapshot(HashSet<PackageInfo> packages, Version applicationVersion, string packagesUrl)
        {
            ApplicationVersion = applicationVersion;
            PackagesUrl = packagesUrl;
            // Local time at construction. The deserializing constructor restores the saved value
            // instead of taking a new one.
            Timestamp = DateTime.Now;
            Packages = packages;
        }

        private PackagesSnapshot(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            ApplicationVersion = new Version(info.GetString("ApplicationVersion"));
            PackagesUrl = info.GetString("PackagesUrl");
            Timestamp = info.GetDateTime("Timestamp");
            Packages = (HashSet<PackageInfo>)info.GetValue("Packages", typeof(HashSet<PackageInfo>));
        }

        public Version ApplicationVersion { get; }
        public string PackagesUrl { get; }
        public DateTime Timestamp { get; }
        /// <summary>
        /// PackageInfo overrides neither Equals nor GetHashCode, so this set tells entries apart by
        /// reference.
        /// </summary>
        public HashSet<PackageInfo> Packages { get; }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Version is written as a string and rebuilt with new Version on load.
            info.AddValue("ApplicationVersion", ApplicationVersion.ToString());
            info.AddValue("PackagesUrl", PackagesUrl);
            info.AddValue("Timestamp", Timestamp);
            info.AddValue("Packages", Packages);
        }
    }
}
