/*
 * Holds a setting dictionary and a setting-reference extractor exactly as passed in, exposing both
 * read-only to ISettings consumers with no checks on either.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    public sealed class Settings : ISettings
    {
        public Settings(IReadOnlyDictionary<string, object> values,
            Interfaces.Compilation.Settings.ISettingReferenceExtractor referenceReferenceExtractor)
        {
            Values = values;
            ReferenceReferenceExtractor = referenceReferenceExtractor;
        }

        public IReadOnlyDictionary<string, object> Values { get; }

        public Interfaces.Compilation.Settings.ISettingReferenceExtractor ReferenceReferenceExtractor { get; }
    }
}
