/*
 * Validates, filters, saves and loads solution setting values. A Settings collection supplies the
 * known names and their type references; incoming string values keyed by name are checked by
 * converting each to its type, then copied as raw strings into a new Settings. SaveSettings wraps
 * those settings in a Solution, lets Store fill a SerializableBeltaroFile and writes it as JSON;
 * LoadSettings reverses that path. Both use the same serializer settings, so files can only be
 * read back with them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Runtime.API;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Handles solution settings serialization and validation
    /// </summary>
	public static class SolutionSettingsHelper
	{
        #region Constants

		/// <summary>
		/// Type names and object references are written into the JSON, which lets polymorphic and
		/// shared objects round-trip but ties the file to these exact settings.
		/// </summary>
		private static readonly JsonSerializerSettings persistenceSettings;

		#endregion

		#region Static Constructor

		static SolutionSettingsHelper()
		{
			persistenceSettings = new JsonSerializerSettings
			{
				PreserveReferencesHandling = PreserveReferencesHandling.Objects,
				ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
				TypeNameHandling = TypeNameHandling.Objects
			};
		}

		#endregion

        #region Public Methods

        /// <summary>
        /// Validates a dictionary of setting values against known solution settings metadata
        /// </summary>
        public static bool ValidateValues(Settings solutionSettings, IDictionary<string, string> settingValues, out List<string> errors)
        {
            // The list is always created, so callers get an empty list rather than null when
            // everything is valid.
            errors = new List<string>();

            // Iterates the metadata, not the values, so unknown keys are ignored and absent
            // settings are not reported as errors.
            foreach (var setting in solutionSettings)
            {
                if (settingValues.ContainsKey(setting.Name))
                {
                    try
                    {
                        // The converted value is discarded; only whether conversion throws
                        // matters. Two bad values give two messages and a false result.
                        TypeReferenceHelpers.ConvertValueToType(setting.TypeReference, setting.Name, settingValues[setting.Name], true);
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                }
            }
            
            return !errors.Any();
        }

        /// <summary>
        /// Gets server settings from a dictionary of setting values by loading data from solution settings metadata
        /// </summary>
        public static Settings GetServerSettings(Settings solutionSettings, IDictionary<string, string> settingValues)
        {
            Settings serverSettings = new Settings();

            foreach (var setting in solutionSettings)
            {
                if (settingValues.ContainsKey(setting.Name))
                {
                    // Keeps the raw string value with the metadata's type reference; only names
                    // present in both collections are copied.
                    serverSettings.Add(new Setting(setting.Name, setting.TypeReference, settingValues[setting.Name], null));
                }
            }

            return serverSettings;
        }

        /// <summary>
        /// Saves server settings to a file
        /// </summary>
        public static void SaveSettings(string settingsFilePath, Settings serverSettings)
        {
            Solution solution = new Solution();

            foreach (var setting in serverSettings)
            {
                // The Solution serves only as a container so Store can persist the settings.
                solution.Settings.Add(setting);
            }
            
            var jsonFile = new SerializableBeltaroFile();
            var store = new Store(jsonFile);

            // Store writes into jsonFile, which is what gets serialized next.
            store.Save(solution);

            var json = JsonConvert.SerializeObject(jsonFile, persistenceSettings);

            // FileMode.Create overwrites any existing file; ReadWrite sharing lets others open it
            // meanwhile.
            using (var fileStream = File.Open(settingsFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            using (var stream = new StreamWriter(fileStream))
            {
                stream.Write(json);
            }
        }

        /// <summary>
        /// Loads server settings from a file
        /// </summary>
        public static Settings LoadSettings(string settingsFilePath)
        {
            // Returns null for a missing file, distinct from a file holding no settings.
            if (!File.Exists(settingsFilePath))
                return null;

            using (var fileStream = File.Open(settingsFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var stream = new StreamReader(fileStream))
            {
                // Deserialized with the same settings used by SaveSettings so the type and
                // reference data resolve.
                var solutionFile = JsonConvert.DeserializeObject<SerializableBeltaroFile>(stream.ReadToEnd(), persistenceSettings);
                var store = new Store(solutionFile);
                var solution = store.Load();

                return solution.Settings;
            }
        }

        #endregion
    }
}
