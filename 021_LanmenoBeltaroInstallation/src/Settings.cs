/*
 * Keeps the update-feed locations and the analytics choice in a JSON file in the common
 * application data folder, as a singleton that is loaded or created on first use. The getters
 * depend on license properties read through LicenseManager. Without AllowCustomUpdates, the
 * default feeds are returned and the feed setters throw. Without AllowDisableAnalytics, analytics
 * read as on and that setter throws. Stored values stay in the fields even while the license hides
 * them. Setters change only memory, so a change lasts only if Save is called. CreateOrLoad
 * replaces a missing or unreadable file with defaults.
 */
using Newtonsoft.Json;
using Lanmeno.Beltaro.Installation.License;
using System;
using System.IO;

namespace Lanmeno.Beltaro.Installation
{
    public class Settings
    {
        public const string DefaultApplicationUpdateRepository = "http://download.example/releases/nuget";
        public const string DefaultPluginUpdateRepository = "http://download.example/componentreleases/nuget";

        /// <summary>
        /// Set once by the static constructor and used by Save and Load.
        /// </summary>
        static string fileName;
        static Settings instance;
        /// <summary>
        /// Guards both first creation in Instance and every Save, so two saves never write the file
        /// at the same time.
        /// </summary>
        static object lockObject = new object();

        string applicationUpdateRepository;
        string pluginUpdateRepository;
        bool sendAnalytics;

        /// <summary>
        /// Empty strings stand for "use the default feed" and are saved that way.
        /// </summary>
        Settings()
        {
            applicationUpdateRepository = string.Empty;
            pluginUpdateRepository = string.Empty;
            sendAnalytics = true;
        }

        static Settings()
        {
            // Reading CommonAppDataPath runs LocalResources' static constructor, which creates the
            // folder before any file access.
            fileName = Path.Combine(LocalResources.CommonAppDataPath, "Settings.json");
        }

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = CreateOrLoad();
                        }
                    }
                }
                return instance;
            }
        }

        public bool AllowCustomUpdates
        {
            get
            {
                // The name must match the property name in the license. With no license or no such
                // property the answer is false; a value such as "True" converts, and text that is
                // not a boolean throws.
                return LicenseManager.Instance.GetLicensePropertyValue("AllowCustomUpdates", false);
            }
        }

        public bool AllowDisableAnalytics
        {
            get
            {
                return LicenseManager.Instance.GetLicensePropertyValue("AllowDisableAnalytics", false);
            }
        }

        public string ApplicationUpdateRepository
        {
            get
            {
                // Example: a stored "C:\feeds" with AllowCustomUpdates false still returns the
                // default feed.
                if (string.IsNullOrEmpty(applicationUpdateRepository) || !AllowCustomUpdates)
                {
                    return DefaultApplicationUpdateRepository;
                }
                else
                {
                    return applicationUpdateRepository;
                }
            }
            set
            {
                // The permission check runs first, so without the license property even an empty
                // value throws.
                ValidateAllowCustomUpdates();
                ValidateIsValidUri("ApplicationUpdateRepository", value);
                // An empty value is accepted and makes the getter return the default again.
                applicationUpdateRepository = value;
            }
        }

        public string PluginUpdateRepository
        {
            get
            {
                if (string.IsNullOrEmpty(pluginUpdateRepository) || !AllowCustomUpdates)
                {
                    return DefaultPluginUpdateRepository;
                }
                else
                {
                    return pluginUpdateRepository;
                }
            }
            set
            {
                ValidateAllowCustomUpdates();
                ValidateIsValidUri("PluginUpdateRepository", value);
                pluginUpdateRepository = value;
            }
        }

        public bool SendAnalytics
        {
            get
            {
                // Without the license property, analytics are reported as on whatever is stored.
                if (!AllowDisableAnalytics)
                {
                    return true;
                }
                else
                {
                    return sendAnalytics;
                }
            }
            set
            {
                if (!AllowDisableAnalytics)
                {
                    throw new NotSupportedException("License does not allow this operation.");
                }
                else
                {
                    sendAnalytics = value;
                }
            }
        }

        private void ValidateAllowCustomUpdates()
        {
            if (!AllowCustomUpdates)
            {
                throw new NotSupportedException("License does not allow this operation.");
            }
        }

        private static void ValidateIsValidUri(string propertyName, string propertyValue)
        {
            // Null or empty means "use the default" and skips URI parsing.
            if (string.IsNullOrEmpty(propertyValue))
            {
                return;
            }
            try
            {
                // Only absolute URIs parse. "C:\feeds" becomes a file URI and passes, while a
                // relative "feeds" throws and is wrapped below.
                new Uri(propertyValue);
            }
            catch (Exception exc)
            {
                throw new Exception($"{propertyName} value [{propertyValue}] must be a URL or directory.", exc);
            }
        }

        public void Save()
        {
            lock (lockObject)
            {
                // CreateText truncates the file, so no bytes from a longer earlier version are
                // left behind.
                using (StreamWriter file = File.CreateText(fileName))
                using (JsonTextWriter writer = new JsonTextWriter(file))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartObject();
                    writer.WritePropertyName("applicationUpdateRepository");
                    writer.WriteValue(applicationUpdateRepository);
                    writer.WritePropertyName("pluginUpdateRepository");
                    writer.WriteValue(pluginUpdateRepository);
                    writer.WritePropertyName("sendAnalytics");
                    // Written as the text "True" or "False" so that bool.Parse in Load can read it
                    // back.
                    writer.WriteValue(sendAnalytics.ToString());
                    writer.WriteEndObject();
                }
            }
        }

        static Settings CreateOrLoad()
        {
            if (File.Exists(fileName))
            {
                try
                {
                    // Any failure, including an unparsable sendAnalytics value, deletes the file;
                    // defaults are then written in its place.
                    return Load();
                }
                catch
                {
                    File.Delete(fileName);
                }
            }

            var newSettings = new Settings();
            newSettings.Save();
            return newSettings;
        }

        static Settings Load()
        {
            var settings = new Settings();
            using (StreamReader file = File.OpenText(fileName))
            using (JsonTextReader reader = new JsonTextReader(file))
            {
                // Every token is scanned. Unknown names are ignored, and missing names keep the
                // constructor's defaults.
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName && reader.Value != null)
                    {
                        switch (reader.Value.ToString())
                        {
                            case "applicationUpdateRepository":
                                // ReadAsString moves the reader onto the value that follows the
                                // property name and returns it as text.
                                settings.applicationUpdateRepository = reader.ReadAsString();
                                break;
                            case "pluginUpdateRepository":
                                settings.pluginUpdateRepository = reader.ReadAsString();
                                break;
                            case "sendAnalytics":
                                // bool.Parse ignores case, so "true" and "True" both load; other
                                // text throws, and CreateOrLoad resets the file.
                                settings.sendAnalytics = bool.Parse(reader.ReadAsString());
                                break;
                        }
                    }
                }
            }

            return settings;
        }
    }
}
