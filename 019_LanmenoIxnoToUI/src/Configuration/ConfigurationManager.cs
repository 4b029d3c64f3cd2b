/*
 * Keeps the designer's settings in one ConfigurationValues object, loaded once in the constructor
 * from a JSON file in the user data folder, or built from defaults when no file exists. Every
 * setter and every changing method alters that object and then calls Save, which rewrites the
 * whole file. The file therefore matches the last change made through this class. Getters read
 * only memory, so edits made to the file from elsewhere while the designer runs are not seen and
 * are overwritten by the next save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.IxnoTo.UI.Configuration
{
    /// <summary>
    /// Reads the designer configuration from the user's data folder and writes it back on every
    /// change.
    /// </summary>
    internal sealed class ConfigurationManager
    {
        private const string ConfigurationFileName = "DesignerConfiguration.json";
        /// <summary>
        /// Upper bound on the recent-solutions list; AddRecentSolutionFilePath drops the oldest
        /// entries past this count.
        /// </summary>
        private const int MaximumRecentSolutionFilePaths = 10;

        private readonly string configurationFilePath;
        /// <summary>
        /// Single in-memory copy that every getter reads; Save writes all of it.
        /// </summary>
        private readonly ConfigurationValues values;

        public ConfigurationManager(IApplicationContext context)
        {
            configurationFilePath = Path.Combine(context.Data.UserDataPath, ConfigurationFileName);

            // A first run has no file yet and starts from the defaults.
            values = File.Exists(configurationFilePath)
                ? JsonSerializer.Deserialize<ConfigurationValues>(File.ReadAllText(configurationFilePath))
                : new ConfigurationValues();
        }

        public string DefaultSolutionDirectory
        {
            get => values.DefaultSolutionDirectory;
            set { values.DefaultSolutionDirectory = value; Save(); }
        }

        /// <summary>
        /// Only assigning a new array saves it; changing a Server inside the returned array alters
        /// memory alone, and the change reaches the file only when some later setter calls Save.
        /// </summary>
        public Server[] Servers
        {
            get => values.Servers;
            set { values.Servers = value; Save(); }
        }

        public string LastDeployedServerName
        {
            get => values.LastDeployedServerName;
            set { values.LastDeployedServerName = value; Save(); }
        }

        public bool ShowBlankSlateServiceEventPopup
        {
            get => values.ShowBlankSlateServiceEventPopup;
            set { values.ShowBlankSlateServiceEventPopup = value; Save(); }
        }

        /// <summary>
        /// No setter here; the flag can only be turned off, through DisableAddPluginsAnimation.
        /// </summary>
        public bool IsAddPluginsAnimationEnabled => values.IsAddPluginsAnimationEnabled;

        public string Theme
        {
            get => values.Theme;
            set { values.Theme = value; Save(); }
        }

        public void DisableAddPluginsAnimation()
        {
            values.IsAddPluginsAnimationEnabled = false;
            Save();
        }

        /// <summary>
        /// The most recently used solution file first.
        /// </summary>
        public IEnumerable<string> GetRecentSolutionFilePaths() => values.RecentSolutionFilePaths;

        /// <summary>
        /// Example: with [A, B] stored and "b" passed, Where drops B because case is ignored and
        /// Prepend gives [b, A], so the newest casing wins; with ten entries and a new path, Take
        /// drops the tenth.
        /// </summary>
        public void AddRecentSolutionFilePath(string path)
        {
            // A path already in the list moves to the top instead of standing twice.
            values.RecentSolutionFilePaths = values.RecentSolutionFilePaths
                .Where(p => !p.Equals(path, StringComparison.OrdinalIgnoreCase))
                .Prepend(path)
                .Take(MaximumRecentSolutionFilePaths)
                .ToArray();
            Save();
        }

        /// <summary>
        /// The folder is created first because on a first run it may not exist, and WriteAllText
        /// cannot create it; any I/O exception reaches the caller of the setter.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configurationFilePath));
            File.WriteAllText(configurationFilePath, JsonSerializer.Serialize(values));
        }
    }
}
