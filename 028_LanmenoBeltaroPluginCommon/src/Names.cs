using System;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Provides methods to help with validating and correcting names for
	/// components (services, functions) and properties.
	/// </summary>
	public static class Names
	{
		/// <summary>
		/// Matches a leading digit or any character outside letters, digits and underscore; with
		/// IgnoreCase, a-z also covers A-Z.
		/// </summary>
		private const string invalidCharacterPattern = @"^\d|[^a-z0-9_]";
		private static readonly Regex invalidCharacterMatch = new Regex(
			invalidCharacterPattern,
			RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Determines whether the given name is valid. A name can only contain
		/// A-Z, a-z, 0-9 and _ (underscore) and may not start with a number.
		/// </summary>
		/// <param name="name">The name to check.</param>
		/// <param name="throwOnError">Determines whether an exception is thrown if the name is invalid.</param>
		/// <returns>True if the name is valid.</returns>
		public static bool IsNameValid(string name, bool throwOnError = false)
		{
			// Null, empty and whitespace-only names are invalid before the pattern is even
			// checked.
			bool result = !string.IsNullOrWhiteSpace(name) && !invalidCharacterMatch.IsMatch(name);
			if(!result && throwOnError)
			{
				throw new Exception("A name can only contain A-Z, a-z, 0-9 and _ (underscore) and may not start with a number.");
			}

			return result;
		}

		/// <summary>
		/// Corrects the given name if it contains invalid characters / an
		/// invalid starting letter. The name must not be blank.
		/// </summary>
		/// <param name="name">The name to get valid replacement for.</param>
		/// <returns>The given name, or a 'corrected' version of it.</returns>
		public static string GetValidName(string name)
		{
			// A null name is treated as empty and then trimmed, so both null and whitespace-only
			// names throw below.
			name = (name ?? string.Empty).Trim();
			if (string.IsNullOrEmpty(name))
			{
				throw new Exception("Name cannot be null or blank.");
			}
			if (invalidCharacterMatch.IsMatch(name))
			{
				// Replace invalid characters
				var builder = new System.Text.StringBuilder();
				foreach (char letter in name)
				{
					// Only ASCII letters, digits and underscore are kept, matching IsNameValid.
					if ((letter >= 'a' && letter <= 'z') || (letter >= 'A' && letter <= 'Z') || (letter >= '0' && letter <= '9') || letter == '_')
						builder.Append(letter);
					else
					{
						builder.Append('_');
						// Each invalid character becomes "_" followed by its numeric code, so
						// "a-b" becomes "a_45b" and different inputs stay distinct.
						builder.Append((int)letter);
					}
				}
				name = builder.ToString();
			}
			// Checked after replacement, so a leading digit gets a prefix: "1x" becomes "_1x".
			if(char.IsNumber(name[0]))
			{
				// Name can't start with number
				name = "_" + name;
			}

			return name;
		}
	}
}
