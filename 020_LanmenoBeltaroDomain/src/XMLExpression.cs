using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents an XML expression that can contain Beltaro expressions.
    /// Expressions will be contained within the <![CDATA[ <BeltaroExpression></BeltaroExpression>]]> token
    /// For Example:
    /// <![CDATA[ <APILogDetails><created><BeltaroExpression>&gt;Date()</BeltaroExpression></created></APILogDetails> ]]>
    /// </summary>
    [Serializable]
    public class XMLExpression : ComplexExpression
    {
        /// <summary>
        /// The lazy match pairs each opening tag with the nearest closing tag, and without
        /// Singleline an expression cannot span lines. Leading whitespace stays outside the
        /// captured group.
        /// </summary>
        private const string xmlExpressionRegex = @"<BeltaroExpression>\s*(?<expression>.*?)</BeltaroExpression>";

        /// <summary>
        /// This replaces only the text between the tags, so the parsed template keeps the tags and
        /// the regex still finds every slot.
        /// </summary>
        private const string parsedPlaceHolder = "={PARSED}";

        private static readonly Regex xmlRegex;

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLExpression"/> class.
        /// </summary>
        /// <param name="xmlExpression">The XML inside a CDATA block.</param>
        /// <param name="scopedData">The scoped data.</param>
        public XMLExpression(string xmlExpression, ScopedData scopedData)
            : base(xmlExpression, scopedData)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="XMLExpression" /> class with allocated expressions.
        /// </summary>
        /// <param name="parsedExpression">The parsed expression.</param>
        /// <param name="expressions">The child expressions</param>
        protected XMLExpression(string parsedExpression, IEnumerable<IExpression> expressions)
            : base(parsedExpression, expressions)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XMLExpression"/> class for serialization.
        /// </summary>
        /// <param name="info">All the data needed to serialize or deserialize an object.</param>
        /// <param name="context">Describes the source and destination of a serialized stream.</param>
        protected XMLExpression(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        ///     Initializes the <see cref="XMLExpression" /> class.
        /// </summary>
        static XMLExpression()
        {
            xmlRegex = new Regex(xmlExpressionRegex, RegexOptions.Compiled);
        }

        /// <summary>
        /// Determines whether the value is XML with an inner Beltaro Expression
        ///     which can also be injected..
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns></returns>
        public static bool IsXMLWithExpression(string val)
        {
            // Null, or text not starting with '<', returns false without parsing.
            if (val?.StartsWith("<") == true)
            {
                try
                {
                    // Just attempt to load it it - should throw if invalid XML.
                    new XmlDocument().LoadXml(val);
                    // Well-formed XML is not enough; at least one tag pair must also be present.
                    return xmlRegex.IsMatch(val);
                }
                catch
                {
                    // Intentionally swallow exceptions - this method is used
                    // to check whether the value is XML rather than to throw exceptions
                    // about invalid XML.
                }
            }

            return false;
        }

        /// <inheritdoc />
        protected override IExpression CreateNew(string parsedExpression, IEnumerable<IExpression> expressions)
        {
            return new XMLExpression(parsedExpression, expressions);
        }

        /// <inheritdoc />
        protected override string GetExpression(string parsedExpression, IEnumerable<IExpression> expressions)
        {
            // The list is reversed to pair with matches walked from the last. It must hold one
            // expression per match, or ElementAt throws.
            var expressionsStack = expressions.ToList();
            expressionsStack.Reverse();

            string result = parsedExpression;

            int index = 0;
            foreach (var match in xmlRegex
                .Matches(result)
                .OfType<Match>()
                .Reverse())
            {
                var expressionGroup = match.Groups["expression"];
                result = result
                    .Remove(expressionGroup.Index, expressionGroup.Length)
                    .Insert(expressionGroup.Index, expressionsStack.ElementAt(index++).GetExpression());
            }

            return result;
        }

        /// <inheritdoc />
        protected override string GetCompiledExpression(string parsedExpression, IEnumerable<Tuple<IExpression, string[]>> resolvedReferences, Func<ScopedData> getScopedData)
        {
            // Because the pattern has a capture group, Split also returns the captured text. The
            // parts alternate between literal XML and "={PARSED}", and the tags are dropped.
            // Newlines are removed because the result becomes a single C# string literal.
            var xmlExprParts = xmlRegex.Split(parsedExpression.Replace(Environment.NewLine, string.Empty));

            int expressionIndex = 0;

            for (int idx = 0; idx < xmlExprParts.Length; idx++)
            {
                var currentPart = xmlExprParts[idx];
                if (currentPart == parsedPlaceHolder)
                {
                    var reference = resolvedReferences.ElementAt(expressionIndex++);
                    // This closes the literal, appends the converted value and reopens the
                    // literal.
                    var replacement = $"\" + Lanmeno.Beltaro.Runtime.SDK.Converter.ConvertToXml({reference.Item1.GetCompiledExpression(reference.Item2, getScopedData)}) + \"";
                    xmlExprParts[idx] = replacement;
                }
                else
                {
                    // Quotes are escaped so the literal XML stays inside the emitted string.
                    xmlExprParts[idx] = currentPart.Replace("\\", "\\\\").Replace("\"", "\\\"");
                }
            }

            // For "<a><BeltaroExpression>={PARSED}</BeltaroExpression></a>", the parts are "<a>",
            // "={PARSED}" and "</a>", which gives "\"<a>\" + ...ConvertToXml(x) + \"</a>\"".
            return $"\"{string.Join(string.Empty, xmlExprParts)}\"";
        }

        /// <inheritdoc />
        protected override void ExtractTemplatedExpression(string expression, ScopedData scopedData, out string parsedExpression, out IEnumerable<IExpression> expressions)
        {
            if (!IsXMLWithExpression(expression))
            {
                throw new Exception("String to parse is not an XML string with expression(s).");
            }

            var parsedExpressions = new List<IExpression>();

            // Matches are walked from last to first, so each Remove/Insert shifts only text after
            // the slots still to be replaced. The indices come from the original string.
            foreach (var match in xmlRegex
                .Matches(expression)
                .OfType<Match>()
                .Reverse())
            {
                if (match.Groups["expression"] != null)
                {
                    var expr = match.Groups["expression"];
                    // The text is taken as it appears in the raw string, so XML entities are not
                    // decoded here.
                    parsedExpressions.Add(CSharpExpression.Create(expr.Value, scopedData));
                    expression = expression.Remove(expr.Index, expr.Length).Insert(expr.Index, parsedPlaceHolder);
                }
            }

            parsedExpression = expression;
            // Restores document order, which GetExpression and GetCompiledExpression both rely on.
            parsedExpressions.Reverse();
            expressions = parsedExpressions;
        }
    }
}
