using System.Text.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence
{
	/// <summary>
	/// Provides methods for working with JSON validators and deserializing JSON content.
	/// </summary>
	internal static class Json
	{
		/// <summary>
		/// Gets the root element of the JSON file.
		/// </summary>
		/// <param name="jsonFilePath">The relative path of the JSON file.</param>
		/// <returns>The root element of the JSON.</returns>
		public static JsonElement Get(string jsonFilePath)
		{
			// The document is disposed on return, so the root is cloned to stay valid after that.
			using var jsonDocument = JsonDocument.Parse(File.ReadAllText(jsonFilePath));
			var root = jsonDocument.RootElement;
			return root.Clone();
		}

		/// <summary>
		/// Retrieves and converts the value of a specified property within a JSON element to the given datatype.
		/// </summary>
		/// <typeparam name="PropertyType">The datatype to which to convert the property value.</typeparam>
		/// <param name="propertyName">The name of the JSON property to retrieve.</param>
		/// <param name="element">The JSON element containing the property.</param>
		/// <returns>The property value converted to the given type.</returns>
		public static PropertyType? GetProperty<PropertyType>(string propertyName, JsonElement element)
		{
			// A missing property yields default: null for strings, false for bool.
			if (!element.TryGetProperty(propertyName, out var propertyElement))
				return default;

			// Throws JsonException when the property's JSON kind does not match the requested
			// type.
			return JsonSerializer.Deserialize<PropertyType>(propertyElement);
		}
	}
}
