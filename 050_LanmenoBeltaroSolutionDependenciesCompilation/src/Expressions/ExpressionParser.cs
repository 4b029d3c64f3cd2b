using System.Text;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Microsoft.CodeAnalysis.CSharp;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// Finds the references in a C# expression: a chain of names joined by "." or "?." that
    /// starts with the full name of data in scope (e.g. "$.Parameters.Name", "$.Settings.Url",
    /// "Function1.Id") is a reference, down to the last name that is a property of the data's type.
    /// A chain starting with "$." that no data in scope starts is an invalid reference; any other
    /// name is plain C#. Text inside string and character literals is left alone, except in the
    /// holes of an interpolated string.
    /// </summary>
    public sealed class ExpressionParser : IExpressionParser
    {
        internal const string ReferencePattern = @"(?:\$(?:\s*\??\.\s*\w+)+|(?<![\w.$])[A-Za-z_]\w*(?:\s*\??\.\s*\w+)*)";
        private const string ResourcePrefix = "$";

        private static readonly Regex tokenRegex = new(
            @"(?<interpolated>(?:\$@|@\$)""(?:[^""]|"""")*""|\$""(?:[^""\\]|\\.)*"")|(?<literal>@""(?:[^""]|"""")*""|""(?:[^""\\]|\\.)*""|'(?:[^'\\]|\\.)*')|(?<reference>" + ReferencePattern + ")");
        private static readonly Regex segmentRegex = new(@"(?<operator>^|\s*\??\.\s*)(?<name>\$|\w+)");

        private readonly IReferenceFactory referenceFactory;
        private readonly TextExpressionUtility textUtility = new();

        public ExpressionParser(IReferenceFactory referenceFactory)
        {
            this.referenceFactory = referenceFactory;
        }

        public IParsedExpressionInfo Parse(string expression, IReadOnlyList<IReferenceExpressionData> referencesInScope)
        {
            var text = textUtility.ToLiteral(expression ?? string.Empty);
            var references = new List<IReferenceExpressionData>();
            var parsedExpression = ParseText(text, referencesInScope, references);
            var syntaxCheckText = string.Format(parsedExpression, references.Select((_, i) => (object)("reference" + i)).ToArray());
            return new ParsedExpressionInfo(
                !string.IsNullOrWhiteSpace(text) && !SyntaxFactory.ParseExpression(syntaxCheckText).ContainsDiagnostics,
                references.All(r => r.IsValid),
                parsedExpression,
                references);
        }

        private string ParseText(string text, IReadOnlyList<IReferenceExpressionData> referencesInScope, List<IReferenceExpressionData> references)
        {
            var parsed = new StringBuilder();
            var position = 0;
            foreach (Match match in tokenRegex.Matches(text))
            {
                parsed.Append(EscapeBraces(text.Substring(position, match.Index - position)));
                position = match.Index + match.Length;
                if (match.Groups["interpolated"].Success)
                {
                    parsed.Append(ParseInterpolatedString(match.Value, referencesInScope, references));
                    continue;
                }
                if (match.Groups["literal"].Success)
                {
                    parsed.Append(EscapeBraces(match.Value));
                    continue;
                }

                var segments = segmentRegex.Matches(match.Value);
                var (reference, segmentCount) = GetReference(segments, referencesInScope);
                if (reference == null)
                {
                    parsed.Append(EscapeBraces(match.Value));
                    continue;
                }
                var index = references.FindIndex(r => r.FullName == reference.FullName);
                if (index < 0)
                {
                    index = references.Count;
                    references.Add(reference);
                }
                // The names after the reference (e.g. a method of its value) stay as they are.
                var referenceLength = segments[segmentCount - 1].Index + segments[segmentCount - 1].Length;
                parsed.Append('{').Append(index).Append('}').Append(EscapeBraces(match.Value.Substring(referenceLength)));
            }
            parsed.Append(EscapeBraces(text.Substring(position)));
            return parsed.ToString();
        }

        /// <summary>
        /// The holes of an interpolated string (between single braces) are expressions and are
        /// parsed as such; the rest of its text is kept.
        /// </summary>
        private string ParseInterpolatedString(string text, IReadOnlyList<IReferenceExpressionData> referencesInScope, List<IReferenceExpressionData> references)
        {
            var parsed = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                if ((text[i] == '{' || text[i] == '}') && i + 1 < text.Length && text[i + 1] == text[i])
                {
                    parsed.Append(EscapeBraces(text.Substring(i++, 2)));
                }
                else if (text[i] == '{')
                {
                    var end = i + 1;
                    for (var depth = 1; depth > 0; end++)
                        depth += text[end] == '{' ? 1 : text[end] == '}' ? -1 : 0;
                    parsed.Append("{{").Append(ParseText(text.Substring(i + 1, end - i - 2), referencesInScope, references)).Append("}}");
                    i = end - 1;
                }
                else
                {
                    parsed.Append(text[i]);
                }
            }
            return parsed.ToString();
        }

        /// <summary>
        /// Gets the reference that the longest leading names stand for, and how many names it
        /// takes; a null reference when the names are no reference.
        /// </summary>
        private (IReferenceExpressionData Reference, int SegmentCount) GetReference(MatchCollection segments, IReadOnlyList<IReferenceExpressionData> referencesInScope)
        {
            IReferenceExpressionData reference = null;
            var count = 0;
            var name = string.Empty;
            for (var i = 0; i < segments.Count; i++)
            {
                name += (i == 0 ? string.Empty : ".") + segments[i].Groups["name"].Value;
                var inScope = referencesInScope.FirstOrDefault(r => r.FullName == name);
                if (inScope != null)
                    (reference, count) = (inScope, i + 1);
            }
            if (reference == null)
            {
                var chain = string.Concat(segments.Select(s => s.Value.Trim()));
                return segments[0].Groups["name"].Value == ResourcePrefix
                    ? (referenceFactory.CreateInvalidReference(chain, chain), segments.Count)
                    : (null, 0);
            }
            // Each following name that is a property of the data's type takes the reference
            // down to that property.
            for (; count < segments.Count; count++)
            {
                var property = reference.Type?.GetProperty(segments[count].Groups["name"].Value);
                if (property == null)
                    break;
                reference = reference.CreatePropertyReference(property, segments[count].Groups["operator"].Value.Trim());
            }
            return (reference, count);
        }

        private static string EscapeBraces(string text) => text.Replace("{", "{{").Replace("}", "}}");
    }
}
