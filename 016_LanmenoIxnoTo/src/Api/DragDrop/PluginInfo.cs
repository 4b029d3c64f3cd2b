/*
 * Carries a plugin's title and package identity through serialization. The identity is stored as
 * separate id and version strings, and deserialization rebuilds the identity from those two
 * strings.
 */
using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using NuGet.Packaging.Core;
using NuGet.Versioning;

namespace Lanmeno.IxnoTo.Api.DragDrop
{
    [Serializable]
    public class PluginInfo : ISerializable
    {
        private const string Id = "Id";
        private const string Version = "Version";

        public PluginInfo(PluginDescriptor descriptor)
        {
            Title = descriptor.Title;
            Identity = descriptor.Identity;
        }

        private PluginInfo(SerializationInfo info, StreamingContext context)
        {
            Title = info.GetString("Title");
            var id = info.GetString(Id);
            var version = info.GetString(Version);
            // The version string written by GetObjectData is read back with NuGetVersion.Parse,
            // which throws if the string is not a valid version.
            Identity = new PackageIdentity(id, NuGetVersion.Parse(version));
        }

        public string Title { get; }

        public PackageIdentity Identity { get; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Title", Title);
            info.AddValue(Id, Identity.Id);
            info.AddValue(Version, Identity.Version.ToString());
        }
    }
}
