/*
 * Pairs a package's search metadata with a plugin version and controls how the pair is serialized.
 */
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System;

namespace Lanmeno.Beltaro.Packages.API.Server
{
    [Serializable]
    class PackageInfo : System.Runtime.Serialization.ISerializable
    {
        public PackageInfo(SerializablePackageSearchMetadata package, NuGetVersion beltaroPluginVersion)
        {
            Package = package;
            BeltaroPluginVersion = beltaroPluginVersion;
        }

        /// <summary>
        /// Lets a debug package share the same Package slot as a feed package.
        /// </summary>
        public PackageInfo(DebugPackageSearchMetadata package, NuGetVersion beltaroPluginVersion)
        {
            Package = package;
            BeltaroPluginVersion = beltaroPluginVersion;
        }

        public IPackageSearchMetadata Package { get; }
        public NuGetVersion BeltaroPluginVersion { get; }

        private PackageInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Always casts the stored value to SerializablePackageSearchMetadata, whichever
            // constructor built the serialized instance.
            Package = (SerializablePackageSearchMetadata)info.GetValue("Package", typeof(SerializablePackageSearchMetadata));
            BeltaroPluginVersion = new NuGetVersion(info.GetString("BeltaroPluginVersion"));
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Package", Package);
            // Stored as its string form and parsed back by the NuGetVersion constructor on load.
            info.AddValue("BeltaroPluginVersion", BeltaroPluginVersion.ToString());
        }
    }
}
