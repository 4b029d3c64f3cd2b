using System;
using System.Text;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// The rule for the names of solution items, properties and types, which become identifiers in the generated
    /// code: a name can only contain A-Z, a-z, 0-9 and _ (underscore) and may not start with a number.
    /// </summary>
    public class NameUtility : INameUtility
    {
        private const string InvalidNameMessage = "A name can only contain A-Z, a-z, 0-9 and _ (underscore) and may not start with a number.";

        /// <summary>
        /// Matches a leading digit or any character outside letters, digits and underscore; with IgnoreCase, a-z also
        /// covers A-Z.
        /// </summary>
        private static readonly Regex invalidCharacterMatch = new Regex(@"^\d|[^a-z0-9_]", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Null, empty and whitespace-only names are invalid.
        /// </summary>
        public bool IsNameValid(string name, out string errorMessage)
        {
            var isValid = !string.IsNullOrWhiteSpace(name) && !invalidCharacterMatch.IsMatch(name);
            errorMessage = isValid ? null : InvalidNameMessage;
            return isValid;
        }

        /// <summary>
        /// Corrects a name with invalid characters: each becomes "_" followed by its character code, so "a-b" becomes
        /// "a_45b", and a name starting with a digit gets a leading "_". The name must not be blank.
        /// </summary>
        public string GetValidName(string name)
        {
            name = (name ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(name))
                throw new Exception("Name cannot be null or blank.");

            if (invalidCharacterMatch.IsMatch(name))
            {
                var builder = new StringBuilder();
                foreach (var letter in name)
                {
                    if (IsValidCharacter(letter))
                        builder.Append(letter);
                    else
                        builder.Append('_').Append((int)letter);
                }
                name = builder.ToString();
            }

            if (char.IsDigit(name[0]))
                name = "_" + name;

            return name;
        }

        private static bool IsValidCharacter(char letter)
        {
            return letter is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9') or '_';
        }
    }
}
