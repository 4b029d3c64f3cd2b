/*
 * Builds a PluginFeed from an application context. The feed URI and the offline and prerelease
 * flags come from its settings, and the plugin, standard plugin and async plugin versions come
 * from its info. The debug package and logger callback pass straight through.
 */
using System;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Server;

namespace Lanmeno.Beltaro.Common.Sdk.Extensions
{
    public static class PluginFeedExtensions
    {
        public static PluginFeed CreatePluginFeed(
            this IApplicationContext context, 
            DebugPluginPackage debugPluginPackage, 
            Action<string, System.Diagnostics.TraceLevel> loggerCallback)
        {
            return new PluginFeed(
                context.Settings.BeltaroNuGetUri,
                context.Settings.IsOfflinePackageSource,
                context.Settings.AllowPrereleasePackages,
                context.Info.PluginVersion,
                context.Info.StandardPluginVersion,
                context.Info.AsyncPluginVersion,
                debugPluginPackage,
                loggerCallback);
        }
    }
}
