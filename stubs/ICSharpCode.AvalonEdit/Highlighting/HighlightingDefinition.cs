// Stand-in for the ICSharpCode.AvalonEdit.Highlighting types (AvalonEdit, not served here): a
// highlighting definition with its named colours and main rule set, its rules, and the manager
// instance that the loader is given.

using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }

        HighlightingRuleSet MainRuleSet { get; }
    }

    /// <summary>
    /// A named colour of a definition.
    /// </summary>
    public class HighlightingColor
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A set of rules.
    /// </summary>
    public class HighlightingRuleSet
    {
        public IList<HighlightingRule> Rules { get; } = new List<HighlightingRule>();
    }

    /// <summary>
    /// Text that matches the regular expression takes the colour.
    /// </summary>
    public class HighlightingRule
    {
        public Regex Regex { get; set; }

        public HighlightingColor Color { get; set; }
    }

    /// <summary>
    /// The manager of the known definitions; definitions loaded here are not registered in it.
    /// </summary>
    public class HighlightingManager
    {
        private HighlightingManager()
        {
        }

        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }

    internal class HighlightingDefinition : IHighlightingDefinition
    {
        public List<HighlightingColor> Colors { get; } = new List<HighlightingColor>();

        public IEnumerable<HighlightingColor> NamedHighlightingColors => Colors;

        public HighlightingRuleSet MainRuleSet { get; } = new HighlightingRuleSet();
    }
}
