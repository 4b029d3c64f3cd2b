/*
 * Builds a SolutionDependencyFeed from an application context. The feed URI and the offline and
 * prerelease flags come from its settings, and the plugin, standard, async and compilation
 * versions come from its info. The logger callback passes straight through.
 */
using System;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Server;

namespace Lanmeno.Beltaro.Common.Sdk.Extensions
{
    public static class SolutionDependencyFeedExtensions
    {
        public static SolutionDependencyFeed CreateSolutionDependencyFeed(
            this IApplicationContext context, 
            Action<string, System.Diagnostics.TraceLevel> loggerCallback)
        {
            return new SolutionDependencyFeed(
                    context.Settings.BeltaroNuGetUri,
                    context.Settings.IsOfflinePackageSource,
                    context.Settings.AllowPrereleasePackages,
                    context.Info.PluginVersion,
                    context.Info.StandardPluginVersion,
                    context.Info.AsyncPluginVersion,
                    context.Info.CompilationVersion,
                    loggerCallback);
        }
    }
}
