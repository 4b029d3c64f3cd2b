/*
 * Tests plugin package restore and the plugin feed against a folder feed under a temporary root
 * for each test. CreatePackage writes each package with an assembly built by Mono.Cecil and
 * NuGet's PackageBuilder. CreateManager builds a PluginPackageManager over that feed and a
 * packages folder, and each test restores or lists packages and then checks the result. The tag
 * given to CreatePackage marks a package as a plugin and also carries the interface version it
 * targets, which the host compares with its own 1.0.
 */
using System.Runtime.Versioning;
using Mono.Cecil;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Packages.Api.Exceptions;
using Lanmeno.Beltaro.Packages.Api.Server;
using Xunit;

namespace Lanmeno.Beltaro.Packages.Tests;

/// <summary>
/// Installs plugin packages built here from a local folder feed (the offline package source), so
/// no network is used.
/// </summary>
public sealed class PluginPackageManagerTests : IDisposable
{
    /// <summary>
    /// xUnit creates the class once per test, so each test gets its own root. The feed and packages
    /// folders sit below it, and Dispose removes everything.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("beltaro-packages-").FullName;

    private string FeedPath => Path.Combine(root, "feed");

    private string PackagesPath => Path.Combine(root, "packages");

    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public async Task RestoresPluginWithLowestMatchingDependencyFromLocalFeed()
    {
        // The plugin asks for range "1.0.0", which NuGet reads as 1.0.0 or higher, and restore
        // takes the lowest match. So of the two dependency versions, only the 1.0.0 folder must
        // become the resolve path.
        CreatePackage("Sample.Dependency", "1.0.0", "");
        CreatePackage("Sample.Dependency", "1.1.0", "");
        CreatePackage("Sample.Plugin", "1.0.0", "Beltaro6_Plugin_1.0.0", new PackageDependency("Sample.Dependency", VersionRange.Parse("1.0.0")));
        using var loadContextProvider = new PackageLoadContextProvider();
        var manager = CreateManager(loadContextProvider);
        var plugin = new PackageIdentity("Sample.Plugin", NuGetVersion.Parse("1.0.0"));

        var result = await manager.RestoreAsync([plugin], null, CancellationToken.None);
        var pluginPackage = manager[plugin];

        Assert.Empty(result.Warnings);
        // The full type name is the package id, used as namespace, plus the class name, giving
        // Sample.Plugin.SampleFunction.
        Assert.Equal(["Sample.Plugin.SampleFunction"], pluginPackage.FunctionTypeNames);
        // The packages folder holds the lowercased id, then the version, then lib/net10.0 as it
        // was packed.
        Assert.Equal(Path.Combine(PackagesPath, "sample.dependency", "1.0.0", "lib", "net10.0"), Assert.Single(pluginPackage.DependencyResolvePaths));
    }

    [Fact]
    public async Task RefusesPluginBuiltForNewerMinorInterfacesVersion()
    {
        // The tag targets interfaces 1.1.0 while the host has 1.0. Restore still completes, but
        // reading the package from the manager must throw PackageNotCompatibleException.
        CreatePackage("Sample.Plugin", "2.0.0", "Beltaro6_Plugin_1.1.0");
        using var loadContextProvider = new PackageLoadContextProvider();
        var manager = CreateManager(loadContextProvider);
        var plugin = new PackageIdentity("Sample.Plugin", NuGetVersion.Parse("2.0.0"));

        await manager.RestoreAsync([plugin], null, CancellationToken.None);

        Assert.Throws<PackageNotCompatibleException>(() => manager[plugin]);
    }

    [Fact]
    public async Task ApproximateDependencyMatchFailsRestoreUnlessWarningsAreAllowed()
    {
        // Only 1.1.0 exists, so the 1.0.0 range resolves to a higher version, which NuGet reports
        // as warning NU1603. Without allowWarnings the restore throws AggregateException; with it,
        // the warning is returned.
        CreatePackage("Sample.Dependency", "1.1.0", "");
        CreatePackage("Sample.Plugin", "1.0.0", "Beltaro6_Plugin_1.0.0", new PackageDependency("Sample.Dependency", VersionRange.Parse("1.0.0")));
        using var loadContextProvider = new PackageLoadContextProvider();
        var manager = CreateManager(loadContextProvider);
        var plugin = new PackageIdentity("Sample.Plugin", NuGetVersion.Parse("1.0.0"));

        await Assert.ThrowsAsync<AggregateException>(() => manager.RestoreAsync([plugin], null, CancellationToken.None));
        var result = await manager.RestoreAsync([plugin], null, CancellationToken.None, allowWarnings: true);

        Assert.StartsWith("NU1603", Assert.Single(result.Warnings));
    }

    [Fact]
    public async Task PluginFeedListsPackagesAfterASearchWithACancelledToken()
    {
        CreatePackage("Sample.Plugin", "1.0.0", "Beltaro6_Plugin_1.0.0");
        // The three 1.0 versions mirror the host versions passed in CreateManager.
        var feed = new PluginFeed(FeedPath, true, false, new Version(1, 0), new Version(1, 0), new Version(1, 0));

        // A search started with an already cancelled token must still finish within 30 seconds. If
        // it does not, WhenAny returns the delay task and Assert.Same fails.
        var cancelledSearch = feed.GetLatestPackagesAsync(null, new CancellationToken(true));
        Assert.Same(cancelledSearch, await Task.WhenAny(cancelledSearch, Task.Delay(TimeSpan.FromSeconds(30))));

        // A new search afterwards must still complete and find the single plugin in the feed.
        var search = feed.GetLatestPackagesAsync(null, CancellationToken.None);
        Assert.Same(search, await Task.WhenAny(search, Task.Delay(TimeSpan.FromSeconds(30))));
        Assert.Equal("Sample.Plugin", Assert.Single(await search).Identity.Id);
    }

    /// <summary>
    /// The host's plugin, standard and async interfaces are all version 1.0.
    /// </summary>
    private PluginPackageManager CreateManager(PackageLoadContextProvider loadContextProvider) =>
        new(PackagesPath, FeedPath, true, new FrameworkName(".NETCoreApp,Version=v10.0"), new Version(1, 0), new Version(1, 0), new Version(1, 0),
            null, null, null, loadContextProvider);

    /// <summary>
    /// Writes a .nupkg into the feed. A package tagged as a plugin gets an assembly with a public
    /// function provider class, others an empty assembly.
    /// </summary>
    private void CreatePackage(string id, string version, string tags, params PackageDependency[] dependencies)
    {
        // The assembly is written beside the feed, named by id and version, so two versions of one
        // id get separate files.
        var assemblyFilePath = Path.Combine(root, $"{id}.{version}.dll");
        using (var assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition(id, new Version(1, 0)), id, ModuleKind.Dll))
        {
            // Only a package tagged as a plugin gets a type; the other assemblies stay empty.
            if (tags.Contains("Beltaro6_Plugin_"))
            {
                var module = assembly.MainModule;
                var function = new TypeDefinition(id, "SampleFunction", Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Class, module.TypeSystem.Object);
                // IFunctionProvider is imported from the real interfaces assembly, so the built
                // class refers to the same interface the host looks for.
                function.Interfaces.Add(new InterfaceImplementation(module.ImportReference(typeof(IFunctionProvider))));
                module.Types.Add(function);
            }
            assembly.Write(assemblyFilePath);
        }

        var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse(version), Description = id };
        builder.Authors.Add("Tests");
        builder.Tags.Add(tags);
        // Dependencies are grouped under net10.0, the framework the manager is built with.
        builder.DependencyGroups.Add(new PackageDependencyGroup(NuGetFramework.Parse("net10.0"), dependencies));
        // The DLL goes under lib/net10.0, which is the folder the restore test expects as the
        // dependency's resolve path.
        builder.Files.Add(new PhysicalPackageFile { SourcePath = assemblyFilePath, TargetPath = $"lib/net10.0/{id}.dll" });

        Directory.CreateDirectory(FeedPath);
        // Each package is saved as id.version.nupkg directly in the feed folder.
        using var stream = File.Create(Path.Combine(FeedPath, $"{id}.{version}.nupkg"));
        builder.Save(stream);
    }
}
