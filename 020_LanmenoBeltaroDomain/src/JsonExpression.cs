/*
 * Holds a JSON text in which any object of the shape {"BeltaroExpression": "<code>"} carries an
 * embedded C# expression, and compiles the whole text into C# source for an interpolated string.
 * Construction replaces each embedded code string with a quoted placeholder and walks the parsed
 * JSON to collect, in document order, the path to each expression object together with its parsed
 * CSharpExpression. References is the concatenation of the inner expressions' references, and
 * compilation expects resolved values in that same order, slicing them per placeholder. The i-th
 * regex match is paired with the i-th collected placeholder, so both walks must visit expressions
 * in the same left-to-right order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.Serialization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

[Serializable]
public class JsonExpression : IExpression, Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpression, ICompilableExpression, ISerializable, IExtendedCustomPersistenceReader<ScopedData>
{
    /// <summary>
    /// Marker property name, used both by the identifier regex and by the JSON traversal, so the
    /// two agree on what counts as an expression object.
    /// </summary>
    public const string JsonExpressionPropertyName = "BeltaroExpression";
    /// <summary>
    /// JsonExpressionRegex matches expression objects; JsonRegexOptions re-serializes code text;
    /// VerbatimStringRegex finds C# @"..." literals; NewLineRegex finds CRLF pairs.
    /// </summary>
    private static readonly Regex JsonExpressionRegex;
    private static readonly JsonSerializerOptions JsonRegexOptions;
    private static readonly Regex VerbatimStringRegex;
    private static readonly Regex NewLineRegex;

    /// <summary>
    /// Matches an object with exactly one "BeltaroExpression" property whose value is a JSON string;
    /// the lazy match with the (?&lt;!\\) lookbehind stops at the first quote that is not escaped.
    /// The "expression" group keeps the surrounding quotes.
    /// </summary>
    private static readonly string JsonExpressionIdentifierRegex =
        "{\\s*\"" + JsonExpressionPropertyName + "\"\\s*:\\s*(?<expression>\".*?(?<!\\\\)\")\\s*}";

    /// <summary>
    /// Serialized, this becomes the JSON string "\"[PARSED]\"" with its quotes, so it can take the
    /// exact place of the quoted expression group; {"BeltaroExpression": "a + b"} becomes
    /// {"BeltaroExpression": "[PARSED]"}.
    /// </summary>
    private const string ParsedPlaceholder = "[PARSED]";
    private static readonly string SerializedParsedPlaceholder;

    /// <summary>
    /// The original JSON with every embedded code string swapped for the serialized placeholder;
    /// the code itself lives only in expressionPlaceholders.
    /// </summary>
    private readonly string parsedExpression;
    /// <summary>
    /// One entry per expression object, in document order, each with its path from the JSON root.
    /// </summary>
    private readonly IEnumerable<ExpressionPlaceholder> expressionPlaceholders;

    /// <summary>
    /// Throws unless the text is valid JSON containing at least one expression object.
    /// </summary>
    public JsonExpression(string expression, ScopedData scopedData)
    {
        ExtractTemplatedExpression(expression, scopedData, out parsedExpression, out expressionPlaceholders);
        References = GetReferences();
    }

    /// <summary>
    /// References is not stored by GetObjectData, so it is rebuilt from the restored placeholders.
    /// </summary>
    protected JsonExpression(SerializationInfo info, StreamingContext context)
    {
        parsedExpression = info.GetString("ParsedExpression");
        expressionPlaceholders = (IEnumerable<ExpressionPlaceholder>)info.GetValue("ExpressionPlaceholders", typeof(ExpressionPlaceholder[]));
        References = GetReferences();
    }

    /// <summary>
    /// Builds an instance from already split parts without reparsing; used when references or type
    /// paths change.
    /// </summary>
    private JsonExpression(string parsedExpression, IEnumerable<ExpressionPlaceholder> expressionPlaceholders)
    {
        this.parsedExpression = parsedExpression;
        this.expressionPlaceholders = expressionPlaceholders;
        References = GetReferences();
    }

    static JsonExpression()
    {
        SerializedParsedPlaceholder = JsonSerializer.Serialize(ParsedPlaceholder);
        JsonExpressionRegex = new Regex(JsonExpressionIdentifierRegex, RegexOptions.Compiled);
        JsonRegexOptions = new JsonSerializerOptions
        {
            // Use unsafe encoder because we don't want the characters to be escaped
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        // Matches @" followed by any non-quote characters or doubled quotes, up to the closing
        // quote.
        VerbatimStringRegex = new Regex("@\"([^\"]|\"\")*\"", RegexOptions.Compiled);
        NewLineRegex = new Regex("\\r\\n", RegexOptions.Compiled);
    }

    public bool IsEmpty => string.IsNullOrEmpty(parsedExpression);

    public bool IsAssignable => false;

    public bool HasReferences => References.Any();

    public IEnumerable<IReference> References { get; private set; }

    public IEnumerable<CSharpExpression> Expressions => expressionPlaceholders.Select(p => p.Expression);

    public string GetExpression() => 
        ReplaceExpressionPlaceholders(parsedExpression, index => JsonSerializer.Serialize(Expressions.ElementAt(index).GetExpression(), JsonRegexOptions));

    public string GetCompiledExpression(string[] resolvedReferences, Func<ScopedData> getScopedData, IConversionStrategy conversionStrategy)
    {
        // Each reference needs exactly one resolved value, because GetResolvedExpressionInfos
        // slices the array by position.
        if (References.Count() != resolvedReferences.Length)
        {
            throw new Exception("The number of resolved values does not match the number of references.");
        }
        return GetCompiledExpression(parsedExpression, GetResolvedExpressionInfos(resolvedReferences), getScopedData, conversionStrategy);
    }

    public IExpression UpdateReference(IReference @new, IReference old)
    {
        // The instance is returned unchanged when old is not among its references, compared with
        // ==.
        if (!References.Any(x => x == old))
        {
            return this;
        }

        // Only the inner expressions change; parsedExpression stays as is because it holds
        // placeholders, not code.
        var newExpressionPlaceholders = expressionPlaceholders
            .Select(p => new ExpressionPlaceholder(
                p.TypePath,
                (CSharpExpression)p.Expression.UpdateReference(@new, old))
            ).ToList();

        return new JsonExpression(parsedExpression, newExpressionPlaceholders);
    }

    public Task RefreshRuntimeValues(ScopedData scopedData)
    {
        // All inner refreshes are started before waiting; with no expressions, Task.WhenAll on an
        // empty array completes at once.
        var tasks = new List<Task>();

        foreach(var expression in Expressions)
        {
            tasks.Add(expression.RefreshRuntimeValues(scopedData));
        }

        return Task.WhenAll(tasks.ToArray());
    }

    public ITypePropertyReferenceParser GetTypePropertyReferenceParser(ITypeReference typeReference)
        => new JsonExpressionTypePropertyReferenceParser(this, typeReference);

    public override string ToString() => GetExpression();

    /// <summary>
    /// Both the placeholder text and the inner expressions must match, so two instances with the
    /// same JSON shape but different code are not equal.
    /// </summary>
    public override bool Equals(object obj) => obj is JsonExpression exp && exp.parsedExpression == parsedExpression &&
                                               exp.Expressions.ElementsAreEqual(Expressions);

    /// <summary>
    /// The hash is taken from the parsed text, which Equals also compares, so equal instances
    /// hash the same.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(parsedExpression);

    /// <summary>
    /// The regex alone could match inside text that is not JSON, so validity is checked as well.
    /// </summary>
    public static bool IsJsonWithExpression(string val) => JsonHelpers.IsValidJson(val) && JsonExpressionRegex.IsMatch(val);

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("ParsedExpression", parsedExpression);
        // Stored as an array to match the type the deserialization constructor asks for.
        info.AddValue("ExpressionPlaceholders", expressionPlaceholders.ToArray());
    }

    public void PopulateFromExtendedData(ScopedData scopedData, ISerializer serializer)
    {
        foreach (var expression in Expressions)
        {
            expression.PopulateFromExtendedData(scopedData, serializer);
        }
        // Rebuilt afterwards so References reflects the inner expressions as they are after being
        // populated.
        References = GetReferences();
    }

    /// <summary>
    /// Pairs an embedded expression with the property and list-element steps leading to it from the
    /// JSON root.
    /// </summary>
    [Serializable]
    private class ExpressionPlaceholder : ISerializable
    {
        public ExpressionPlaceholder(IEnumerable<PathComponent> typePath, CSharpExpression expression)
        {
            TypePath = typePath;
            Expression = expression;
        }

        protected ExpressionPlaceholder(SerializationInfo info, StreamingContext context)
        {
            // Paths are stored as strings, where "[]" stands for a list element and any other
            // string for a property name.
            IEnumerable<string> typePath = (IEnumerable<string>)info.GetValue("typePath", typeof(string[]));
            TypePath = typePath.Select(p => p == "[]" ? PathComponent.ForListElement() : PathComponent.ForProperty(p));
            Expression = (CSharpExpression)info.GetValue("expression", typeof(CSharpExpression));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Path components that are neither properties nor list elements cannot be stored and
            // throw.
            info.AddValue("typePath", TypePath.Select(p => p.Type switch
            {
                PathComponentType.Property => p.PropertyName,
                PathComponentType.ListElement => "[]",
                _ => throw new ArgumentOutOfRangeException("Unhandled path component type: " + p.Type),
            }).ToArray());
            info.AddValue("expression", Expression);
        }

        public IEnumerable<PathComponent> TypePath { get; }
        public CSharpExpression Expression { get; }
    }

    /// <summary>
    /// One placeholder together with the slice of resolved reference values that belongs to its
    /// expression.
    /// </summary>
    private sealed class ResolvedExpressionInfo
    {
        public ResolvedExpressionInfo(IEnumerable<PathComponent> typePath, CSharpExpression expression, string[] resolvedReferences)
        {
            TypePath = typePath;
            Expression = expression;
            ResolvedReferences = resolvedReferences;
        }

        public IEnumerable<PathComponent> TypePath { get; }
        public CSharpExpression Expression { get; }
        public string[] ResolvedReferences { get; }
    }

    // This splits the string at each placeholder (the string "[PARSED]" in JSON format).
    // Literal segments are escaped for use in an interpolated string, and each placeholder is replaced
    // with its compiled expression converted to JSON.
    private string GetCompiledExpression(string parsedExpression, IReadOnlyList<ResolvedExpressionInfo> resolvedExpressionInfos, Func<ScopedData> getScopedData, IConversionStrategy conversionStrategy)
    {
        // Newlines are stripped so no raw line break ends up in the single-line string literal.
        // Because the regex has a capturing group, Split keeps the captured quoted placeholder as
        // its own segment while dropping the surrounding object text:
        // {"a":{"BeltaroExpression":"[PARSED]"}} splits into {"a":, "[PARSED]" and }.
        var segments = JsonExpressionRegex.Split(parsedExpression.Replace(Environment.NewLine, string.Empty));
        var resolvedExpressionInfoIndex = 0;
        for (var i = 0; i < segments.Length; i++)
        {
            var segment = segments[i];
            if (segment == SerializedParsedPlaceholder)
            {
                // The index advances once per placeholder segment, in step with the order of
                // resolvedExpressionInfos.
                var resolvedExpressionInfo = resolvedExpressionInfos[resolvedExpressionInfoIndex++];
                var expression = resolvedExpressionInfo.Expression.GetCompiledExpression(resolvedExpressionInfo.ResolvedReferences, getScopedData, conversionStrategy);
                // Indexes of verbatim literals in the compiled code, compared below with the
                // positions of CRLF matches in the same string.
                var verbatimStringMatches = VerbatimStringRegex.Matches(expression);
                var newExpression = NewLineRegex.Replace(expression, (newLineMatch) =>
                {
                    // A CRLF strictly inside a verbatim literal must keep its meaning; any other
                    // CRLF is plain layout and is dropped.
                    if (!verbatimStringMatches.Any(verbatimStringMatch =>
                            verbatimStringMatch.Index < newLineMatch.Index &&
                            newLineMatch.Index < verbatimStringMatch.Index + verbatimStringMatch.Length))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        // Closes the verbatim literal, adds a regular string holding an escaped
                        // CRLF, and reopens a verbatim literal, so @"a<CRLF>b" becomes @"a" +
                        // "\r\n" + @"b".
                        return "\" + \"\\r\\n\" + @\"";
                    }
                });
                // The outer braces are doubled braces around a single brace pair, producing
                // {converted} as an interpolation hole in the generated string, so the whole
                // expression object is replaced by the converted value.
                segments[i] = $"{{{conversionStrategy.ConvertToJson(newExpression, resolvedExpressionInfo.TypePath)}}}";
            }
            else
            {
                // Backslashes are doubled first so the backslashes added before quotes are not
                // doubled again; braces are doubled so they stay literal in the interpolated
                // string, turning {"a": into {{\"a\":.
                segments[i] = segment.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("{", "{{").Replace("}", "}}");
            }
        }
        // Wraps all segments in $"..." so the result is C# source for one interpolated string.
        return $"$\"{string.Join(string.Empty, segments)}\"";
    }

    // This JSON parser reads the JSON (which should be a string containing JSON with expressions).
    // For each string property in the JSON, it looks for the pattern "\"BeltaroExpression\"\s*:\s*".
    // If a string property contains this pattern, then the string property is an expression which is replaced by the
    // string "[PARSED]" in JSON format. The expression enclosed within the property subsequently becomes part of the JsonExpression
    // object and is, itself, also parsed recursively.
    private void ExtractTemplatedExpression(string expression, ScopedData scopedData, out string parsedExpression, out IEnumerable<ExpressionPlaceholder> expressionPlaceholders)
    {
        if (!IsJsonWithExpression(expression))
        {
            throw new Exception("String to parse is not a JSON string with expressions.");
        }
        // Every quoted code string is replaced with the same placeholder, whatever its index.
        parsedExpression = ReplaceExpressionPlaceholders(expression, _ => SerializedParsedPlaceholder);

        // The document is disposed at the end of the method, so ToArray forces the lazy traversal,
        // which reads JsonElements, while it is still open.
        using var jsonDocument = JsonDocument.Parse(expression);
        expressionPlaceholders = GetPlaceholderExpressions(jsonDocument.RootElement, scopedData).ToArray();
    }

    /// <summary>
    /// Rewrites each expression object, keeping the text before and after its quoted group and
    /// replacing only the group, quotes included. The counter is captured by the evaluator, so
    /// replacements receive 0, 1, 2… in match order.
    /// </summary>
    private string ReplaceExpressionPlaceholders(string expression, Func<int, string> getReplacementText)
    {
        var i = 0;
        return JsonExpressionRegex.Replace(expression, (match) =>
        {
            var expressionGroup = match.Groups["expression"];
            // Group positions are absolute in the input, so they are made relative to the match
            // before slicing match.Value.
            var expressionIndex = expressionGroup.Index - match.Index;
            var startText = match.Value[..expressionIndex];
            var placeholderText = getReplacementText(i++);
            var endText = match.Value[(expressionIndex + expressionGroup.Length)..];
            return startText + placeholderText + endText;
        });
    }

    /// <summary>
    /// Starts the walk at the root with an empty path.
    /// </summary>
    private IEnumerable<ExpressionPlaceholder> GetPlaceholderExpressions(JsonElement jsonElement, ScopedData scopedData)
        => GetPlaceholderExpressions(jsonElement, Enumerable.Empty<PathComponent>(), scopedData);

    private IEnumerable<ExpressionPlaceholder> GetPlaceholderExpressions(JsonElement jsonElement, IEnumerable<PathComponent> typePath, ScopedData scopedData)
    {
        switch (jsonElement.ValueKind)
        {
            case JsonValueKind.Object:
                var objectEnumerator = jsonElement.EnumerateObject();
                // An object counts as an expression only when BeltaroExpression is its sole property,
                // which mirrors the single-property shape the regex matches.
                if (objectEnumerator.Count() == 1 && objectEnumerator.First().Name == JsonExpressionPropertyName)
                {
                    // An expression object is a leaf; its value is not searched further.
                    return Enumerable.Repeat(new ExpressionPlaceholder(typePath,
                        CSharpExpression.Create(objectEnumerator.First().Value.GetString(), scopedData)), 1);
                }

                // Any other object is searched through every property, adding the property name to
                // the path.
                return jsonElement.EnumerateObject()
                    .SelectMany(p => GetPlaceholderExpressions(p.Value, typePath.Append(PathComponent.ForProperty(p.Name)), scopedData));
            case JsonValueKind.Array:
                // All array elements share one path with a list-element step and no index.
                var listTypePath = typePath.Append(PathComponent.ForListElement());
                return jsonElement.EnumerateArray().SelectMany(e => GetPlaceholderExpressions(e, listTypePath, scopedData));
            default:
                // Strings, numbers, booleans and null hold no expressions.
                return Enumerable.Empty<ExpressionPlaceholder>();
        }
    }

    private IReadOnlyList<ResolvedExpressionInfo> GetResolvedExpressionInfos(string[] resolvedReferences)
    {
        var resolvedExpressionInfos = new List<ResolvedExpressionInfo>();
        var resolvedReferencesOffset = 0;
        // Offsets into resolvedReferences advance by each expression's reference count. With
        // counts 2, 0 and 1 and values [r0, r1, r2], the slices are [r0, r1], [] and [r2].
        foreach (var placeholder in expressionPlaceholders.Where(p => p.Expression != default))
        {
            int referencesCount = placeholder.Expression.References.Count();
            resolvedExpressionInfos.Add(new ResolvedExpressionInfo(placeholder.TypePath, placeholder.Expression, resolvedReferences[resolvedReferencesOffset..(resolvedReferencesOffset + referencesCount)]));
            resolvedReferencesOffset += referencesCount;
        }
        return resolvedExpressionInfos;
    }

    /// <summary>
    /// ToImmutableList makes References a snapshot that is only refreshed where GetReferences is
    /// called again.
    /// </summary>
    private IEnumerable<IReference> GetReferences() =>
        Expressions.SelectMany(ex => ex.References).ToImmutableList();

    /// <summary>
    /// The inner parser handles property references found in the placeholder JSON text, while this
    /// class updates the type paths stored with each placeholder.
    /// </summary>
    private sealed class JsonExpressionTypePropertyReferenceParser : TypePropertyReferenceParser<JsonExpression>
    {
        private readonly ITypePropertyReferenceParser innerParser;

        public JsonExpressionTypePropertyReferenceParser(JsonExpression jsonExpression, ITypeReference typeReference) : base(jsonExpression, typeReference)
        {
            // Built over parsedExpression, so the inner parser sees placeholders and never the
            // embedded code.
            this.innerParser = TypePropertyReferenceParserFactory.GetTypePropertyReferenceParser(jsonExpression.parsedExpression, typeReference);
        }

        public override IEnumerable<TypePropertyReference> GetTypePropertyReferences() => this.innerParser.GetTypePropertyReferences();

        /// <summary>
        /// Takes the new text from the inner parser, then walks each placeholder path from the root
        /// type. A property step is renamed when the current type has a property with old's Id and
        /// the step's name equals old's name. If the walk leaves the type model, the placeholder is
        /// kept unchanged and the partly built path is dropped.
        /// </summary>
        public override object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
            => new JsonExpression((string)this.innerParser.UpdateTypePropertyReference(@new, old),
                this.Value.expressionPlaceholders.Select(expressionPlaceholder =>
                {
                    var typeReference = this.TypeReference;
                    var newTypePath = new List<PathComponent>();

                    foreach (var p in expressionPlaceholder.TypePath)
                    {
                        var newPathComponent = p;
                        if (p.Type == PathComponentType.Property)
                        {
                            if (typeReference.GetProperties().Any(p => p.Id == old.Id) && p.PropertyName == old.Name)
                            {
                                newPathComponent = PathComponent.ForProperty(@new.Name);
                            }
                        }
                        newTypePath.Add(newPathComponent);

                        switch (p.Type)
                        {
                            case PathComponentType.Property:
                                // The walk descends using the step's stored name, not the renamed
                                // one.
                                var property = typeReference.GetProperty(p.PropertyName);
                                if (property == default) { return expressionPlaceholder; }
                                typeReference = property.TypeReference;
                                break;
                            case PathComponentType.ListElement:
                                if (!typeReference.IsList) { return expressionPlaceholder; }
                                typeReference = typeReference.GetEnumerableContentType();
                                break;
                            default:
                                throw new Exception("Unhandled path component type: " + p.Type);
                        }
                    }

                    return new ExpressionPlaceholder(newTypePath, expressionPlaceholder.Expression);

                }).ToArray());

        /// <summary>
        /// Placeholders whose path passes through the removed property are dropped, and the others
        /// are kept with their paths unchanged.
        /// </summary>
        public override object RemoveTypePropertyReference(TypePropertyReference propertyToRemove)
            => new JsonExpression((string)this.innerParser.RemoveTypePropertyReference(propertyToRemove),
                this.Value.expressionPlaceholders.Where(p => !PathContainsRemovedReference(p, propertyToRemove)).ToArray());

        /// <summary>
        /// Uses the same walk as the rename. It returns true at the first step naming the removed
        /// property on a type that has it, and false when the path ends or leaves the type model.
        /// </summary>
        private bool PathContainsRemovedReference(ExpressionPlaceholder expressionPlaceholder, TypePropertyReference propertyToRemove)
        {
            var typeReference = this.TypeReference;
            foreach (var p in expressionPlaceholder.TypePath)
            {
                if (p.Type == PathComponentType.Property)
                {
                    if (typeReference.GetProperties().Any(p => p.Id == propertyToRemove.Id) && p.PropertyName == propertyToRemove.Name)
                    {
                        return true;
                    }
                }

                switch (p.Type)
                {
                    case PathComponentType.Property:
                        var property = typeReference.GetProperty(p.PropertyName);
                        if (property == default) { return false; }
                        typeReference = property.TypeReference;
                        break;
                    case PathComponentType.ListElement:
                        if (!typeReference.IsList) { return false; }
                        typeReference = typeReference.GetEnumerableContentType();
                        break;
                    default:
                        throw new Exception("Unhandled path component type: " + p.Type);
                }
            }

            return false;
        }
    }
}
