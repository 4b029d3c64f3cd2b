/*
 * Tells whether a plugin descriptor's identity id equals the standard plugin id, ignoring case; a
 * null descriptor, identity or id gives false.
 */
using System;
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Common.Sdk.Extensions
{
    public static class PluginDescriptorExtensions
    {
        public static bool IsStandardPlugin(this PluginDescriptor pluginDescriptor)
        {
            return pluginDescriptor?.Identity?.Id?.Equals(
                $"Lanmeno.Beltaro.Plugins.Standard", StringComparison.OrdinalIgnoreCase) == true;
        }
    }
}
