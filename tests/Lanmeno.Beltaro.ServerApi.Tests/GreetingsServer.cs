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
    private readonly PackageIdentity[] dependencies;

    public GreetingsServer()
    {
        SolutionDependencyServices.Register();
        Server = new Server.Api.Server(new ServerContext(folder, Path.Combine(folder, "feed")));
        dependencies = [CreateSolutionDependencyPackage(typeof(SolutionDependencies.Types.TypeReferenceFactory)),
            CreateSolutionDependencyPackage(typeof(SolutionDependencies.Compilation.Compiler))];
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
    public string WriteArchive(params Process[] processes)
    {
        var solution = new Solution("Greetings");
        foreach (var process in processes)
            solution.Items.Add(process);
        var context = Server.Context;
        using var loadContextProvider = new PackageLoadContextProvider();
        var packages = Path.Combine(folder, "designer packages");
        var dependencyManager = new SolutionDependencyManager(packages, context, loadContextProvider, null, null);
        dependencyManager.ResetAndUsePackagesAsync(dependencies, null, CancellationToken.None).GetAwaiter().GetResult();
        var solutionFolder = Directory.CreateTempSubdirectory("Greetings").FullName;
        new SolutionWriter(solutionFolder, new Secrets(), new PluginManager(packages, context, loadContextProvider), dependencyManager, context).Save(solution);
        var archive = Path.Combine(folder, $"{Guid.NewGuid():N}.lsoz");
        Deployment.Compress(solutionFolder, archive);
        Directory.Delete(solutionFolder, true);
        return archive;
    }

    /// <summary>
    /// Writes a package of the solution dependency assembly holding the type into the local feed,
    /// as the solution dependencies are published, for the framework the host runs on.
    /// </summary>
    private PackageIdentity CreateSolutionDependencyPackage(Type type)
    {
        var id = type.Assembly.GetName().Name;
        var framework = NuGetFramework.ParseFrameworkName(Server.Context.Info.FrameworkVersion.FullName, DefaultFrameworkNameProvider.Instance);
        var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse("1.0.0"), Description = id };
        builder.Authors.Add("Tests");
        builder.Tags.Add("Beltaro6_SolutionDependency");
        builder.DependencyGroups.Add(new PackageDependencyGroup(framework, []));
        builder.Files.Add(new PhysicalPackageFile { SourcePath = type.Assembly.Location, TargetPath = $"lib/{framework.GetShortFolderName()}/{id}.dll" });
        using var stream = File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "feed")).FullName, $"{id}.1.0.0.nupkg"));
        builder.Save(stream);
        return new PackageIdentity(id, builder.Version);
    }
}
