using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Some code DOM helper methods
    /// </summary>
    public class CodeDomHelpers
    {
        /// <summary>
        /// In addition to a standard check on unacceptable identifiers, also checks unexpected preceeding underscores
        /// </summary>
        /// <param name="name">The name to verify</param>
        /// <returns>A valid identifier</returns>
        public string CreateValidIdentifier(string name)
        {
            // Obtain a valid name using our own rules.
            name = Names.GetValidName(name);   
    
            // Using CSharpCodeProvider, potentially alter the name to conform with C# requirements/suggestions
            string validName = codeProvider.CreateValidIdentifier(name);
            
            // Replace preceeding underscore with @. Otherwise, ignore - CreateValidIdentifier already rendered it valid
            if (validName != name && validName.StartsWith("_"))
                name = "@" + validName.Substring(1);
            
            // Return the result
            return name;
        }

        /// <summary>
        /// A single provider, created per helper instance, is used for every identifier check.
        /// </summary>
        protected CSharpCodeProvider codeProvider = new CSharpCodeProvider();
    }
}
