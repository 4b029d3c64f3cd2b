using System;
using System.CodeDom.Compiler;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Compiler.Helpers
{
    /// <summary>
    /// The set of static methods providing generic code parser helper functions.
    /// </summary>
    public static class SyntaxHelpers
    {
        /// <summary>
        /// Create a valid C# identifier from the specified string.
        /// The value is prepended with an "@" if it is not a valid C# identifier, such as a reserved C# keyword.
        /// </summary>
        public static string CreateValidIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            // The name is normalised before the keyword check, so the "@" prefix applies to the
            // normalised form.
            name = Names.GetValidName(name);

            // A name still invalid after normalisation, such as a reserved keyword, gets the
            // verbatim "@" prefix.
            using (CodeDomProvider codeProvider = CodeDomProvider.CreateProvider("C#"))
                return codeProvider.IsValidIdentifier(name) ? name : "@" + name;
        }
    }
}
