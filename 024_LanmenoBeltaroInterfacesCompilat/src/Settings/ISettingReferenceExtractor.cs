/*
 * Extracts the setting references contained in one setting value string.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Settings
{
    public interface ISettingReferenceExtractor
    {
        IReadOnlyList<SettingReference> ExtractReferences(string settingValue);
    }
}
