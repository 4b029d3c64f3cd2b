/*
 * Turns a successful process outcome into either its raw string result or a flat string-to-string
 * map of the top-level properties of a JSON object.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.TestRunner.Api.Extensions
{
    internal static class ProcessOutcomeExtensions
    {
        /// <summary>
        /// Throws when the outcome failed. A non-string result is serialized to JSON, and a null
        /// result returns null.
        /// </summary>
        public static string GetResultAsString(this ProcessOutcome outcome)
        {
            if (!outcome.DidSucceed(out var result, out var failureInfo))
            {
                throw new System.Exception($"{nameof(ProcessOutcome)} is failed.");
            }

            var resultAsString = result as string;
            if (result != null && resultAsString == null)
            {
                return JsonSerializer.Serialize(result);
            }

            return resultAsString;
        }

        public static IReadOnlyDictionary<string, string> GetParsedResult(this ProcessOutcome outcome)
        {
            var result = outcome.GetResultAsString();

            if (string.IsNullOrWhiteSpace(result))
            {
                return ImmutableDictionary<string, string>.Empty;
            }
            var resultObject = JObject.Parse(result);
            var resultProperties = resultObject.Properties();
            // Nested values keep their JSON text through JToken.ToString, so {"a":{"b":1}} maps a
            // to the formatted object text. JSON that is not an object makes JObject.Parse throw.
            return resultProperties.ToImmutableDictionary(p => p.Name, p => p.Value.ToString());
        }
    }
}
