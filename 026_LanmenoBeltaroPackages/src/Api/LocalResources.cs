/*
 * Holds shared string constants: three public tag values and two package IDs that are visible only
 * inside this assembly.
 */
namespace Lanmeno.Beltaro.Packages.API
{
    public class LocalResources
    {
        public const string BeltaroPluginTag = "BeltaroPlugin";
        public const string ObsoletePluginTag = "BeltaroObsolete";
        public const string BreakingChangePluginTag = "BeltaroBreakingChange";
        internal const string PluginCommonPackageID = "Lanmeno.Beltaro.Plugin.Common";
        internal const string PluginUIPackageID = "Lanmeno.Beltaro.Plugin.UI";
    }
}
