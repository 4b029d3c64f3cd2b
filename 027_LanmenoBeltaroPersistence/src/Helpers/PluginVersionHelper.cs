/*
 * Builds, once per process, two display names for the assembly that holds FunctionProvider: its
 * real name, and the same name with only its major version kept.
 */
namespace Lanmeno.Beltaro.Persistence.Helpers
{
    using Plugin.Common;
    using System;
    using System.Reflection;

    internal static class PluginVersionHelper
    {
        public static readonly string CurrentCommonAssemblyName;
        public static readonly string LowestCompatibleCommonAssemblyName;

        static PluginVersionHelper()
        {
            var commonAssemblyName = typeof(FunctionProvider).Assembly.GetName();

            CurrentCommonAssemblyName = commonAssemblyName.ToString();

            // Everything apside from the Major version must be set to 0 to match Plugins.
            var lowestVersion = commonAssemblyName.Version;

            commonAssemblyName.Version = new Version(lowestVersion.Major, 0, 0, 0);

            LowestCompatibleCommonAssemblyName = commonAssemblyName.ToString();
        }
    }
}
