// Stand-in for ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader (AvalonEdit, not served
// here): reads an .xshd definition. It reads its <Color name="..."/> elements
// and the <Rule color="...">regex</Rule> elements of its main (unnamed) <RuleSet>; other elements are
// not used by this editor, which shows no colours.

using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        /// <summary>
        /// Reads a definition. References to other definitions are not followed, so the manager is not asked.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            var root = XDocument.Load(reader).Root;
            var definition = new HighlightingDefinition();

            foreach (var color in root.Elements().Where(e => e.Name.LocalName == "Color"))
            {
                definition.Colors.Add(new HighlightingColor { Name = (string)color.Attribute("name") });
            }

            var mainRuleSet = root.Elements().FirstOrDefault(e => e.Name.LocalName == "RuleSet" && e.Attribute("name") == null);
            if (mainRuleSet != null)
            {
                foreach (var rule in mainRuleSet.Elements().Where(e => e.Name.LocalName == "Rule"))
                {
                    definition.MainRuleSet.Rules.Add(new HighlightingRule
                    {
                        Regex = new Regex(rule.Value.Trim()),
                        Color = definition.Colors.FirstOrDefault(c => c.Name == (string)rule.Attribute("color"))
                    });
                }
            }

            return definition;
        }
    }
}
