/*
 * Parses, rebuilds and compiles JSON text whose embedded expression objects hold C# code. Parsing
 * swaps each expression string for a placeholder and keeps the expressions in a list. Rebuilding
 * puts their text back, and compiling turns the JSON into a C# string literal joined with
 * converted expression values. Every pass walks the objects with the same regex, so the
 * expressions must match the matches in number and order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a JSON value that contains Beltaro expressions: each is an object with the one
    /// property "BeltaroExpression" whose string is a C# expression, for example
    /// {"created": {"BeltaroExpression": "=Date()"}}.
    /// </summary>
    [Serializable]
    public class JSONExpression : ComplexExpression
    {
        /// <summary>
        /// Kept inside each parsed expression object so it still matches jsonRegex, letting later
        /// passes find the same objects.
        /// </summary>
        private const string parsedPlaceHolder = "={PARSED}";
        /// <summary>
        /// Matches an object whose only property is BeltaroExpression with a string value; the
        /// expression group holds the raw, still JSON-escaped characters, escaped quotes included.
        /// </summary>
        private static readonly Regex jsonRegex = new Regex("{\\s*\"BeltaroExpression\"\\s*:\\s*\"(?<expression>(\\\\.|[^\"\\\\])*)\"\\s*}", RegexOptions.Compiled);

        public JSONExpression(string jsonExpression, ScopedData scopedData)
            : base(jsonExpression, scopedData)
        {
        }

        protected JSONExpression(string parsedExpression, IEnumerable<IExpression> expressions)
            : base(parsedExpression, expressions)
        {
        }

        protected JSONExpression(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Determines whether the value is valid JSON with at least one Beltaro expression in it.
        /// </summary>
        public static bool IsJSONWithExpression(string val)
        {
            // The regex test comes first, and only text that passes it is parsed as a whole
            // document.
            if (string.IsNullOrWhiteSpace(val) || !jsonRegex.IsMatch(val))
                return false;

            try
            {
                using (JsonDocument.Parse(val)) return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        protected override IExpression CreateNew(string parsedExpression, IEnumerable<IExpression> expressions)
        {
            return new JSONExpression(parsedExpression, expressions);
        }

        protected override string GetExpression(string parsedExpression, IEnumerable<IExpression> expressions)
        {
            var remaining = new Queue<IExpression>(expressions);
            // Each match takes the next expression's text, JSON-encoded so quotes and backslashes
            // stay valid in the string; Dequeue throws if there are fewer expressions than
            // matches.
            return jsonRegex.Replace(parsedExpression, match => Replace(match, JsonEncodedText.Encode(remaining.Dequeue().GetExpression()).ToString()));
        }

        protected override string GetCompiledExpression(string parsedExpression, IEnumerable<Tuple<IExpression, string[]>> resolvedReferences, Func<ScopedData> getScopedData)
        {
            // The JSON becomes a C# string literal, each expression object replaced by the JSON of
            // the expression's value.
            var json = parsedExpression.Replace(Environment.NewLine, string.Empty);
            // Platform line breaks are removed above because a plain C# string literal cannot hold
            // a raw line break.
            var remaining = new Queue<Tuple<IExpression, string[]>>(resolvedReferences);
            var literal = string.Empty;
            var position = 0;
            // For example {"a": {"BeltaroExpression": "={PARSED}"}} becomes "{\"a\": " +
            // Lanmeno.Beltaro.Runtime.SDK.Converter.ConvertToJson(code) + "}", replacing the whole
            // expression object.
            foreach (Match match in jsonRegex.Matches(json))
            {
                var reference = remaining.Dequeue();
                literal += Escape(json.Substring(position, match.Index - position))
                    + $"\" + Lanmeno.Beltaro.Runtime.SDK.Converter.ConvertToJson({reference.Item1.GetCompiledExpression(reference.Item2, getScopedData)}) + \"";
                position = match.Index + match.Length;
            }
            literal += Escape(json.Substring(position));

            return $"\"{literal}\"";
        }

        protected override void ExtractTemplatedExpression(string expression, ScopedData scopedData, out string parsedExpression, out IEnumerable<IExpression> expressions)
        {
            if (!IsJSONWithExpression(expression))
                throw new Exception("String to parse is not a JSON string with expression(s).");

            var parsedExpressions = new List<IExpression>();
            parsedExpression = jsonRegex.Replace(expression, match =>
            {
                // Wrapping the raw group in quotes and deserializing it as a JSON string undoes
                // its escapes, so an escaped quote becomes a plain quote.
                parsedExpressions.Add(CSharpExpression.Create(JsonSerializer.Deserialize<string>("\"" + match.Groups["expression"].Value + "\""), scopedData));
                return Replace(match, parsedPlaceHolder);
            });
            expressions = parsedExpressions;
        }

        /// <summary>
        /// Backslashes are escaped before quotes so the backslashes added for quotes are not
        /// doubled.
        /// </summary>
        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("\"", "\\\"");

        private static string Replace(Match match, string expressionText)
        {
            var group = match.Groups["expression"];
            // Rebuilds the matched object with only the expression string swapped, keeping its
            // spacing; group.Index counts from the start of the input, hence the offset by
            // match.Index.
            return match.Value.Substring(0, group.Index - match.Index) + expressionText + match.Value.Substring(group.Index - match.Index + group.Length);
        }
    }
}
