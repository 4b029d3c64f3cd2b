/*
 * Caches a repository's component list in a Checksum.data file in its source directory using
 * BinaryFormatter. Load accepts the cache only when the stored plugin version equals the current
 * one and the stored checksum equals a hash of the repository's sorted subdirectory names, so
 * adding or removing a package folder invalidates it. Reads go through a binder that permits a
 * fixed set of types, and file access is serialized by one static lock.
 */
using NuGet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Lanmeno.Beltaro.Packages.API
{
    [Serializable]
    class RepositoryData : ISerializable
    {
        private const string ChecksumFileName = "Checksum.data";
        /// <summary>
        /// One lock for all repositories in the process, shared by Save, Clear and loading.
        /// </summary>
        private static object lockObject = new object();

        private string directoryChecksum;
        private SemanticVersion pluginVersion;
        private IEnumerable<ComponentInfo> componentInfo;

        RepositoryData()
        {
        }

        private RepositoryData(SerializationInfo info, StreamingContext context)
        {
            directoryChecksum = info.GetString("directoryChecksum");
            pluginVersion = (SemanticVersion)info.GetValue("pluginVersion", typeof(SemanticVersion));
            componentInfo = (IEnumerable<ComponentInfo>)info.GetValue("componentInfo", typeof(IEnumerable<ComponentInfo>));
        }

        public static bool Load(IPackageRepository repository, SemanticVersion pluginVersion, out IEnumerable<ComponentInfo> componentInfo)
        {
            // Set before any check so a failed load yields an empty sequence, not null.
            componentInfo = Enumerable.Empty<ComponentInfo>();
            if (!TryLoadRepositoryData(repository, out var savedData))
                return false;
            if (!pluginVersion.Equals(savedData.pluginVersion))
                return false;
            // A missing source directory gives an empty checksum, which matches only a saved empty
            // checksum.
            var calculatedChecksum = CalculateDirectoryChecksum(repository.Source);
            if (savedData.directoryChecksum != calculatedChecksum)
                return false;

            // If we get here, the saved data is valid
            componentInfo = savedData.componentInfo;
            return true;
        }

        public static void Save(IPackageRepository repository, SemanticVersion pluginVersion, IEnumerable<ComponentInfo> componentInfo)
        {
            var repositoryData = new RepositoryData
            {
                directoryChecksum = CalculateDirectoryChecksum(repository.Source),
                pluginVersion = pluginVersion,
                componentInfo = componentInfo
            };
            lock (lockObject)
            {
                // FileMode.Create truncates any existing file, so each save replaces the whole
                // cache.
                using (var fileStream = new FileStream(Path.Combine(repository.Source, ChecksumFileName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    var binFormatter = new BinaryFormatter();
                    binFormatter.Serialize(fileStream, repositoryData);
                }
            }
        }

        public static void Clear(IPackageRepository repository)
        {
            lock (lockObject)
            {
                var checksumFile = Path.Combine(repository.Source, ChecksumFileName);
                // Clearing when no cache exists does nothing.
                if (!File.Exists(checksumFile))
                    return;
                File.Delete(checksumFile);
            }
        }

        /// <summary>
        /// Returns the saved checksum without checking plugin version or current directory state;
        /// false with null when the file is missing or unreadable.
        /// </summary>
        public static bool TryReadDirectoryChecksum(IPackageRepository repository, out string checksum)
        {
            if (TryLoadRepositoryData(repository, out var repositoryData))
            {
                checksum = repositoryData.directoryChecksum;
                return true;
            }
            else
            {
                checksum = null;
                return false;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("directoryChecksum", directoryChecksum);
            info.AddValue("pluginVersion", pluginVersion);
            info.AddValue("componentInfo", componentInfo);
        }

        private static bool TryLoadRepositoryData(IPackageRepository repository, out RepositoryData repositoryData)
        {
            var dataFilePath = Path.Combine(repository.Source, ChecksumFileName);
            if (!File.Exists(dataFilePath))
            {
                repositoryData = null;
                return false;
            }
            try
            {
                lock (lockObject)
                {
                    using (var fileStream = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The binder rejects every type not on its list, and the resulting
                        // exception is caught below, making the load return false.
                        var binFormatter = new BinaryFormatter { Binder = new RepositoryDataBinder() };
                        repositoryData = (RepositoryData)binFormatter.Deserialize(fileStream);
                        return true;
                    }
                }
            }
            catch
            {
                // If the file is there but we have failed to
                // load the repository data for some reason, we should return false.
                repositoryData = null;
                return false;
            }
        }

        /// <summary>
        /// Only the names of immediate subdirectories are hashed, so changes to files inside a
        /// package folder leave the checksum unchanged. Example: subdirectories B and A are sorted
        /// and joined without separator into AB, encoded with Encoding.Default, hashed with SHA-256
        /// and returned as Base64.
        /// </summary>
        private static string CalculateDirectoryChecksum(string rootDirectory)
        {
            if (!Directory.Exists(rootDirectory))
            {
                return string.Empty;
            }

            var subdirs = Directory.GetDirectories(rootDirectory).OrderBy(d => d);
            var md5SourceData = Encoding.Default.GetBytes(string.Join("", subdirs));
            using (SHA256Managed cryptoService = new SHA256Managed())
            {
                byte[] hashed = cryptoService.ComputeHash(md5SourceData);
                return Convert.ToBase64String(hashed);
            }
        }

        private sealed class RepositoryDataBinder : SerializationBinder
        {
            private static readonly Type[] allowedTypes =
            {
                typeof(RepositoryData),
                typeof(ComponentInfo),
                typeof(ComponentPackageInfo),
                typeof(ComponentInfo[]),
                typeof(ComponentPackageInfo[]),
                typeof(List<ComponentInfo>),
                typeof(List<string>),
                typeof(string[]),
                typeof(SemanticVersion),
                typeof(Version)
            };

            /// <summary>
            /// Both the full type name and the full assembly name must match exactly; since an
            /// assembly's full name includes its version, data written against another assembly
            /// version is rejected and the list is rebuilt.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = allowedTypes.FirstOrDefault(t => t.FullName == typeName && t.Assembly.FullName == assemblyName);
                if (type == null)
                    throw new SerializationException("Unexpected type in repository data.");
                return type;
            }
        }
    }
}
