using System;
using System.IO;
using System.Text;
using Lanmeno.Beltaro.Installation.Data;

namespace Lanmeno.Beltaro.Installation.Info
{
    /// <summary>
    /// Represents Lanmeno Beltaro installation details.
    /// </summary>
    /// <remarks>
    /// Though both Designer and Server can exist on the same PC, they are still separate installations. Therefore, installation
    /// details must be stored separately (not in the registry) for both. This class encapsulates this behaviour.
    /// </remarks>
    internal class InstallationDetails
    {
        /// <summary>
        /// Static, so concurrent writes from instances within one process are serialised; other
        /// processes are not covered.
        /// </summary>
        private static readonly object lockObject = new();

        private readonly string fileName;

        public InstallationDetails(IDataLocation data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Stored in the application type's machine folder, so Designer and Server on the same
            // machine each read their own ID file.
            this.fileName = Path.Combine(data.ApplicationDataPath, "Installation.data");

            this.CreateOrLoad();
        }

        /// <summary>
        /// Gets or sets the installation ID.
        /// </summary>
        public string InstallationId { get; private set; }

        private void CreateOrLoad()
        {
            if (File.Exists(this.fileName))
            {
                try
                {
                    // The file contents become the ID verbatim; an empty file yields an empty ID
                    // without throwing.
                    this.Load();
                    return;
                }
                catch
                {
                    File.Delete(this.fileName); // Delete corrupted file
                }
            }

            // A fresh GUID is made only when the file is missing or failed to read, so deleting
            // the file changes the installation ID.
            this.InstallationId = Guid.NewGuid().ToString();
            this.Save();
        }

        private void Load()
        {
            byte[] data = File.ReadAllBytes(this.fileName);
            // No trimming or validation is done, so any whitespace in the file becomes part of the
            // ID.
            this.InstallationId = Encoding.UTF8.GetString(data);
        }

        private void Save()
        {
            lock (lockObject)
            {
                byte[] data = Encoding.UTF8.GetBytes(this.InstallationId);
                File.WriteAllBytes(this.fileName, data);
            }
        }
    }
}
