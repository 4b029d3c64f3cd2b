using System;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Persistence.Helpers
{
    /// <summary>
    /// Type names as stored in solution files: the type's full name and its assembly's simple name,
    /// so that a solution still loads after a plugin's assembly version changes.
    /// </summary>
    internal static class PersistenceHelpers
    {
        private static readonly Regex assemblyDetailsRegex = new Regex(@",\s*(Version|Culture|PublicKeyToken)=[^,\]]*", RegexOptions.Compiled);

        public static string GetNameToPersist(Type type) => GetNameToLoad(type.AssemblyQualifiedName);

        /// <summary>
        /// Drops the version, culture and public key token that files written with full assembly
        /// names hold, including those of generic type arguments.
        /// </summary>
        public static string GetNameToLoad(string typeName) => assemblyDetailsRegex.Replace(typeName, string.Empty);
    }
}
