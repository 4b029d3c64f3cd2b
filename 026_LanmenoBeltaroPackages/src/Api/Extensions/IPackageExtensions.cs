/*
 * Adds tag-based classification checks to IPackage. Every method forwards to the same-named
 * extension on the package's Tags, so IPackage and search metadata share one implementation of
 * each rule. The Is*Plugin and Has*InterfacesReference methods also hand back, through their out
 * parameter, the interfaces version that the tag check reports.
 */
using NuGet.Versioning;
using Lanmeno.Beltaro.Packages.Api.Helpers;

namespace Lanmeno.Beltaro.Packages.Api.Extensions;

internal static class IPackageExtensions
{
    /// <summary>
    /// The result and the out version are whatever Tags.IsPlugin yields; nothing is filtered or
    /// checked here.
    /// </summary>
    public static bool IsPlugin(this IPackage package, out NuGetVersion? pluginInterfacesVersion) =>
        package.Tags.IsPlugin(out pluginInterfacesVersion);

    public static bool IsStandardPlugin(this IPackage package, out NuGetVersion? standardPluginInterfacesVersion) =>
        package.Tags.IsStandardPlugin(out standardPluginInterfacesVersion);

    public static bool IsAsyncPlugin(this IPackage package, out NuGetVersion? asyncPluginInterfacesVersion) =>
        package.Tags.IsAsyncPlugin(out asyncPluginInterfacesVersion);

    internal static bool HasPluginInterfacesReference(this IPackage package, out NuGetVersion? pluginInterfacesVersion) =>
        package.Tags.HasPluginInterfacesReference(out pluginInterfacesVersion);

    internal static bool HasStandardInterfacesReference(this IPackage package, out NuGetVersion? standardInterfacesVersion) =>
        package.Tags.HasStandardInterfacesReference(out standardInterfacesVersion);

    internal static bool HasAsyncInterfacesReference(this IPackage package, out NuGetVersion? asyncInterfacesVersion) =>
        package.Tags.HasAsyncInterfacesReference(out asyncInterfacesVersion);

    internal static bool HasCompilationInterfacesReference(this IPackage package, out NuGetVersion? compilationInterfacesVersion) =>
        package.Tags.HasCompilationInterfacesReference(out compilationInterfacesVersion);

    public static bool IsSolutionDependency(this IPackage package) =>
        package.Tags.IsSolutionDependency();

    public static bool IsObsolete(this IPackage package) =>
        package.Tags.IsObsolete();


    /// <summary>
    /// This overload extends Client.NuGet.Package rather than IPackage, so other IPackage
    /// implementations cannot call it.
    /// </summary>
    public static bool IsBreakingChange(this Client.NuGet.Package package) =>
        package.Tags.IsBreakingChange();
}
