using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Lanmeno.Beltaro.Sdk.UI.UXServices
{
    /// <summary>
    /// Settings kept outside the solution, per user: named groups of string values in one JSON
    /// file under the user's local application data folder. <see cref="Windows.CustomWindow"/>
    /// keeps its place and size here.
    /// </summary>
    public static class ExternalSettings
    {
        private static readonly object lockObject = new object();

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanmeno", "Beltaro", "ExternalSettings.json");

        /// <summary>
        /// Returns the values stored under <paramref name="name"/>, or null when none are stored.
        /// </summary>
        public static Dictionary<string, string> Get(string name)
        {
            lock (lockObject)
            {
                return Load().TryGetValue(name, out var values) ? values : null;
            }
        }

        /// <summary>
        /// Replaces the values stored under <paramref name="name"/> and writes the file.
        /// </summary>
        public static void Set(string name, Dictionary<string, string> values)
        {
            lock (lockObject)
            {
                var settings = Load();
                settings[name] = values;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(settings));
            }
        }

        private static Dictionary<string, Dictionary<string, string>> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath))
                : new Dictionary<string, Dictionary<string, string>>();
        }
    }
}
