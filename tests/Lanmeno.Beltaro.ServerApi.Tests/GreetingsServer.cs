using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.SolutionDependencies.Tests;

namespace Lanmeno.Beltaro.ServerApi.Tests;

/// <summary>
/// One server with the solution "Greetings" deployed from the designer. The server keeps its
/// solutions folder for the life of the process, so these tests share it.
/// </summary>
public sealed class GreetingsServer : IDisposable
{
    private sealed class Secrets : ISecretSaver
    {
        public void Save(string name, string value) { }
    }

    private readonly string folder = Directory.CreateTempSubdirectory("serverapi").FullName;
    private const string SolutionDependencyTag = "Beltaro6_SolutionDependency";
    private readonly PackageIdentity[] dependencies;

    public GreetingsServer()
    {
        SolutionDependencyServices.Register();
        Server = new Server.Api.Server(new ServerContext(folder, Path.Combine(folder, "feed")));
        dependencies = [CreatePackage(SolutionDependencyTag, typeof(SolutionDependencies.Types.TypeReferenceFactory).Assembly),
            CreatePackage(SolutionDependencyTag, typeof(SolutionDependencies.Compilation.Compiler).Assembly)];
        Administrator = Server.Login("admin", "changethis");
        Greet = new Process("Greet");
        using var upload = File.OpenRead(WriteArchive(Greet));
        var tempSolutionFile = TempSolutionFile.Create(Server, "first version", upload);
        tempSolutionFile.UploadFromDesigner(Administrator);
        tempSolutionFile.Delete();
    }

    public Server.Api.Server Server { get; }

    public Server.Api.Security.User Administrator { get; }

    public Process Greet { get; }

    public void Dispose()
    {
        Server.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Saves a solution "Greetings" with the given processes, as the designer does, and returns its
    /// archive.
    /// </summary>
    public string WriteArchive(params Process[] processes) =>
        WriteArchive("Greetings", (_, solution) => { foreach (var process in processes) solution.Items.Add(process); });

    /// <summary>
    /// Saves a solution of the given name, its items added with the designer's plugin manager
    /// using the given plugin packages, as the designer does, and returns its archive.
    /// </summary>
    public string WriteArchive(string name, Action<PluginManager, Solution> addItems, params PackageIdentity[] plugins)
    {
        var solution = new Solution(name);
        var context = Server.Context;
        using var loadContextProvider = new PackageLoadContextProvider();
        var packages = Path.Combine(folder, "designer packages");
        var dependencyManager = new SolutionDependencyManager(packages, context, loadContextProvider, null, null);
        dependencyManager.ResetAndUsePackagesAsync(dependencies, null, CancellationToken.None).GetAwaiter().GetResult();
        var pluginManager = new PluginManager(packages, context, loadContextProvider);
        pluginManager.ResetAndUsePackagesAsync(plugins, null, CancellationToken.None).GetAwaiter().GetResult();
        addItems(pluginManager, solution);
        var solutionFolder = Directory.CreateTempSubdirectory(name).FullName;
        new SolutionWriter(solutionFolder, new Secrets(), pluginManager, dependencyManager, context).Save(solution);
        var archive = Path.Combine(folder, $"{Guid.NewGuid():N}.lsoz");
        Deployment.Compress(solutionFolder, archive);
        Directory.Delete(solutionFolder, true);
        return archive;
    }

    /// <summary>
    /// Writes a package of the given assemblies, named after the first, into the local feed, as
    /// the solution dependencies (tagged "Beltaro6_SolutionDependency") and plugins (tagged
    /// "Beltaro6_Plugin_" and their version) are published, for the framework the host runs on.
    /// </summary>
    public PackageIdentity CreatePackage(string tag, params System.Reflection.Assembly[] assemblies)
    {
        var id = assemblies[0].GetName().Name;
        var framework = NuGetFramework.ParseFrameworkName(Server.Context.Info.FrameworkVersion.FullName, DefaultFrameworkNameProvider.Instance);
        var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse("1.0.0"), Description = id };
        builder.Authors.Add("Tests");
        builder.Tags.Add(tag);
        builder.DependencyGroups.Add(new PackageDependencyGroup(framework, []));
        foreach (var assembly in assemblies)
            builder.Files.Add(new PhysicalPackageFile { SourcePath = assembly.Location, TargetPath = $"lib/{framework.GetShortFolderName()}/{Path.GetFileName(assembly.Location)}" });
        using var stream = File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "feed")).FullName, $"{id}.1.0.0.nupkg"));
        builder.Save(stream);
        return new PackageIdentity(id, builder.Version);
    }
}
