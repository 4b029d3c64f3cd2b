/*
 * Holds the current setting values by name, plus an extractor that finds references inside setting
 * values.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface ISettings
    {
        IReadOnlyDictionary<string, object> Values { get; }

        ISettingReferenceExtractor ReferenceReferenceExtractor { get; }
    }
}
