/*
 * Holds a package's id, title and version plus its resolve paths, serialized by hand in the same
 * key-for-key way as ComponentInfo so RepositoryData can cache it.
 */
using NuGet;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Packages.API.Extensions;

namespace Lanmeno.Beltaro.Packages.API
{
    [Serializable]
    public class ComponentPackageInfo : ISerializable
    {
        /// <summary>
        /// The resolve paths sequence is stored as given and is not enumerated here.
        /// </summary>
        internal ComponentPackageInfo(IPackageMetadata package, IEnumerable<string> resolvePaths)
        {
            Id = package.Id;
            Title = package.Title;
            Version = package.Version;
            ResolvePaths = resolvePaths;
        }

        private ComponentPackageInfo(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("id");
            // Data without a title key falls back to using the Id as the title.
            if (info.TryGetValue("title", out string packageTitle))
                Title = packageTitle;
            else
                Title = Id;
            Version = (SemanticVersion)info.GetValue("version", typeof(SemanticVersion));
            // On load, RepositoryData's binder admits only List<string> and string[] among string
            // collection types, so other sequence types stored here cannot be read back.
            ResolvePaths = (IEnumerable<string>)info.GetValue("resolvePaths", typeof(IEnumerable<string>));
        }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public SemanticVersion Version { get; private set; }

        public IEnumerable<string> ResolvePaths { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("id", Id);
            info.AddValue("title", Title);
            info.AddValue("version", Version);
            info.AddValue("resolvePaths", ResolvePaths);
        }

        /// <summary>
        /// Lets ComponentInfoManager give an additional component the identity of the repository
        /// entry it replaces; it is the only way to change these values after construction.
        /// </summary>
        public void Update(string id, string title, SemanticVersion version, IEnumerable<string> resolvePaths)
        {
            Id = id;
            Title = title;
            Version = version;
            ResolvePaths = resolvePaths;
        }
    }
}
