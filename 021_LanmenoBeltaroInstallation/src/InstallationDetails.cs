/*
 * Gives the machine a persistent installation identifier, stored in a file in the common
 * application data folder. Instance creates the single object on first use, under a double-checked
 * lock. GetDetails reads the stored id through Load; if the file is missing or cannot be read, it
 * deletes the file, generates a new GUID and saves it. On disk, the id is the base64 of its UTF-8
 * bytes, written as a BinaryFormatter-serialized string. Load installs a binder that throws on any
 * type lookup, so a record that needs type binding fails and is treated as a corrupt file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Lanmeno.Beltaro.Installation
{
    public class InstallationDetails
    {
        /// <summary>
        /// Set once by the static constructor and shared by Save and Load.
        /// </summary>
        static readonly string fileName;
        static InstallationDetails instance;
        static object lockObject = new object();

        InstallationDetails()
        {
            // Load replaces this fresh GUID through its object initializer, so only new
            // installations keep it.
            InstallationId = Guid.NewGuid().ToString();
        }

        static InstallationDetails()
        {
            // Reading CommonAppDataPath runs LocalResources' static constructor, which creates the
            // folder, so the file can be created there.
            fileName = Path.Combine(LocalResources.CommonAppDataPath, "Installation.data");
        }

        public string InstallationId { get; private set; }

        public static InstallationDetails Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both saw null from
                // loading or generating two different ids.
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = GetDetails();
                        }
                    }
                }
                return instance;
            }
        }

        private void Save()
        {
            using (var stream = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                var formatter = new BinaryFormatter();
                using (var memoryStream = new MemoryStream())
                {
                    // Example: an id of "abc" becomes UTF-8 bytes 61 62 63, then base64 "YWJj",
                    // which the formatter serializes as a string.
                    formatter.Serialize(memoryStream, Convert.ToBase64String(Encoding.UTF8.GetBytes(InstallationId)));
                    var serializedData = memoryStream.ToArray();
                    // Writing a byte array adds no length prefix, so the file holds exactly the
                    // formatter output that Load deserializes directly.
                    writer.Write(serializedData);
                }
            }
        }

        static InstallationDetails GetDetails()
        {
            if (File.Exists(fileName))
            {
                try
                {
                    return Load();
                }
                catch
                {
                    // Any read failure discards the old id; the code below then issues and saves a
                    // new one.
                    File.Delete(fileName);
                }
            }

            var newDetails = new InstallationDetails();
            newDetails.Save();
            return newDetails;
        }

        static InstallationDetails Load()
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var formatter = new BinaryFormatter { Binder = new NoTypesBinder() };
                // A non-string payload gives null here, FromBase64String then throws, and
                // GetDetails replaces the file.
                var base64 = formatter.Deserialize(stream) as string;
                var id = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
                return new InstallationDetails
                {
                    InstallationId = id
                };
            }
        }

        sealed class NoTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in installation data.");
            }
        }
    }
}
