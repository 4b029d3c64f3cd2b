using System.Text.Json;
using Lanmeno.Beltaro.Persistence.ServerSupport;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence
{
	/// <summary>
	/// Provides utilities for working with persistence settings.
	/// </summary>
	internal static class Settings
	{
		private static readonly string settingsFileExtension = $".{Names.settings}";

		/// <summary>
		/// Loads the settings from a solution folder.
		/// </summary>
		/// <param name="solutionDirectory">The solution folder.</param>
		/// <returns>An array of <see cref="T:Lanmeno.Beltaro.Persistence.ServerSupport.PersistenceSetting" /> objects.</returns>
		public static PersistenceSetting[] Get(string solutionDirectory) =>
			SolutionSummary.GetEntriesFromSolutionFolder(solutionDirectory, $"*{settingsFileExtension}")
			.Select(settingsFilePath => Json.Get(settingsFilePath))
			.Select(jsonSetting => jsonSetting.EnumerateArray().Select(GetSetting).ToArray())
			.DefaultIfEmpty([])
			.First();

		/// <summary>
		/// Loads a list of persistence settings from a .settings file.
		/// </summary>
		/// <param name="settingsFilePath">The .settings file including its full path.</param>
		/// <returns>A list of <see cref="T:Lanmeno.Beltaro.Persistence.ServerSupport.PersistenceSetting" /> objects.</returns>
		public static IReadOnlyList<PersistenceSetting> Load(string settingsFilePath)
		{
			// A missing settings file means no settings rather than an error.
			if (!File.Exists(settingsFilePath))
				return [];

			// The file's root must be a JSON array, else EnumerateArray throws.
			return Json.Get(settingsFilePath).EnumerateArray()
				.Select(GetSetting)
				.ToArray();
		}

		private static PersistenceSetting GetSetting(JsonElement element)
		{
			var id = Json.GetProperty<string>(nameof(PersistenceSetting.Id), element);
			var name = Json.GetProperty<string>(nameof(PersistenceSetting.Name), element);
			var type = Json.GetProperty<string>("Type", element);
			var value = Json.GetProperty<string>(nameof(PersistenceSetting.Value), element);
			// The flag is read from "Secret" rather than a member name, and defaults to false when
			// absent.
			var isSecret = Json.GetProperty<bool>("Secret", element);
			return PersistenceSetting.Create(type, id, name, value, isSecret);
		}
	}
}
