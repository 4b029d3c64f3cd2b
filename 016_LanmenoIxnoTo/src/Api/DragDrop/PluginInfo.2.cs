using System;
using System.Runtime.Serialization;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.SDK.Manager;

namespace Lanmeno.IxnoTo.API.DragDrop
{
    /// <summary>
    /// Encapsulates information about a plugin.
    /// </summary>
    [Serializable]
    public class PluginInfo : ISerializable
    {
        private const string Id = "Id";
        private const string Version = "Version";

        /// <summary>
        /// Creates a new <see cref="PluginInfo"/>.
        /// </summary>
        /// <param name="descriptor">
        /// A <see cref="PluginDescriptor"/> containing plugin details.
        /// </param>
        public PluginInfo(PluginDescriptor descriptor)
        {
            Title = descriptor.Title;
            Identity = descriptor.Identity;
        }

        /// <summary>
        /// This constructor rebuilds the identity from the id and version strings that
        /// GetObjectData wrote. NuGetVersion.Parse throws on a version string it cannot parse.
        /// </summary>
        private PluginInfo(SerializationInfo info, StreamingContext context)
        {
            Title = info.GetString("Title");
            string id = info.GetString(Id);
            string version = info.GetString(Version);
            Identity = new PackageIdentity(id, NuGetVersion.Parse(version));
        }
        
        /// <summary>
        /// Gets the title (i.e. the name) of the plugin.
        /// </summary>
        public string Title { get; }
        
        /// <summary>
        /// Gets the identifier and version of the plugin package.
        /// </summary>
        public PackageIdentity Identity { get; }

        /// <inheritdoc/>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Title", Title);
            info.AddValue(Id, Identity.Id);
            // The full version string is stored, including any prerelease label and build metadata,
            // so a deserialized identity matches the one that was serialized.
            info.AddValue(Version, Identity.Version.ToFullString());
        }
    }
}
