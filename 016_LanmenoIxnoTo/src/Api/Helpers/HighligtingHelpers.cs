/*
 * Loads an AvalonEdit highlighting definition from a resource embedded in this assembly. Each
 * @@name@@ placeholder is first swapped for the colour of the application resource with that name,
 * so the syntax colours follow the application's resources. The edited text is then parsed as XSHD
 * into a definition.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    internal static class HighligtingHelpers
    {
        private const string ColoursMatchPattern = "@@(?<colour>.+?)@@";
        private static readonly Regex coloursMatchRegex;

        static HighligtingHelpers()
        {
            coloursMatchRegex = new Regex(ColoursMatchPattern, RegexOptions.Compiled);
        }

        /// <summary>
        /// Loads a highlighting definition from an embedded resource, replacing colour placeholders with application resource colours
        /// </summary>
        /// <param name="definitionResourceName">Name of the embedded definition resource</param>
        /// <returns>Highlighting definition</returns>
        public static IHighlightingDefinition GetModifiedHighlightingDefinition(string definitionResourceName)
        {
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(definitionResourceName))
            using (var resourceReader = new StreamReader(resourceStream))
            {
                var definition = resourceReader.ReadToEnd();

                Match colourMatch;
                // Each pass takes the first remaining placeholder and replaces every copy of it,
                // so the loop ends once none are left. A name that is missing or not a
                // SolidColorBrush throws.
                while ((colourMatch = coloursMatchRegex.Match(definition)).Success)
                {
                    var colourName = colourMatch.Groups["colour"].Value;
                    if (!(Application.Current.TryFindResource(colourName) is SolidColorBrush brush))
                        throw new Exception("Cannot locate resource colour " + colourName + ".");

                    definition = definition.Replace(colourMatch.Value, brush.Color.ToString());
                }

                using (var definitionReader = new StringReader(definition))
                using (var xmlReader = new XmlTextReader(definitionReader) { XmlResolver = null })
                {
                    return HighlightingLoader.Load(xmlReader, HighlightingManager.Instance);
                }
            }
        }
    }
}
