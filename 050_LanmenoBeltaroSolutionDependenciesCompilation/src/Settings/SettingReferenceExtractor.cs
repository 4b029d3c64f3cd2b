using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Settings
{
    /// <summary>
    /// Finds the references to other settings in a setting's value, written as "{SettingName}".
    /// </summary>
    public sealed class SettingReferenceExtractor : ISettingReferenceExtractor
    {
        public IReadOnlyList<SettingReference> ExtractReferences(string settingValue) =>
            SettingHelpers.FindReferences(settingValue).Select(r => new SettingReference(r.Text, r.SettingName)).ToList();
    }
}
