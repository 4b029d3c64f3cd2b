/*
 * Runs the console test runner's Program.Main in the same process, against a solution folder that
 * the ShopFolder fixture saves once for the whole class. The fixture packs the two solution
 * dependency assemblies as NuGet packages into the folder's .test_runner/Packages offline feed and
 * points a dependency manager at them. It then saves solution "Shop" with test project Tests,
 * fixture Orders, and the tests Creates and Pays. Run captures the console output and error text.
 * Each test checks the exit code, compared with Result values, and the text or JSON output of one
 * command.
 */
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.SolutionDependencies.Tests;
using Newtonsoft.Json.Linq;
using Xunit;
using Program = Lanmeno.Beltaro.TestRunner.Console.Program;

namespace Lanmeno.Beltaro.TestRunner.Console.Tests;

/// <summary>
/// A plugin function that fails its process with the message "expected 10, got 0".
/// </summary>
public sealed class FailFunctionProvider() : TextFunctionProvider(
    builder => builder.AddCode("throw new System.Exception(\"expected 10, got 0\");"));

/// <summary>
/// The solution folder "Shop" as the designer saves it: test project Tests with fixture Orders,
/// whose test Creates passes and whose test Pays fails. The solution dependencies (type system and
/// compiler) are in the test runner's packages folder, as after an earlier restore, since no
/// package feed is reachable here.
/// </summary>
public sealed class ShopFolder : IDisposable
{
    /// <summary>
    /// Saved secrets are thrown away. The solution here has no secrets to keep.
    /// </summary>
    private sealed class Secrets : ISecretSaver
    {
        public void Save(string name, string value) { }
    }

    public ShopFolder()
    {
        // The process-wide resolver must be registered before building domain objects.
        SolutionDependencyServices.Register();
        var context = new ApplicationContext("Designer", null);
        // Folder is set by its property initializer, which runs before this constructor body, so
        // the path already exists here.
        var packages = Directory.CreateDirectory(Path.Combine(Folder, ".test_runner", "Packages")).FullName;
        // One package is built for each dependency assembly. Their identities are passed to the
        // dependency manager below.
        var dependencies = new[] { typeof(SolutionDependencies.Types.TypeReferenceFactory), typeof(SolutionDependencies.Compilation.Compiler) }
            .Select(type => AddSolutionDependencyPackage(type, packages, context)).ToArray();

        var solution = new Solution("Shop");
        var tests = new Domain.TestProject("Tests");
        var orders = new Domain.Folder("Orders");
        // Pays is the test given the failing function. Creates has no functions.
        var pays = new Process("Pays") { ProcessType = ProcessType.Test };
        solution.Items.Add(tests);
        tests.Items.Add(orders);
        orders.Items.Add(new Process("Creates") { ProcessType = ProcessType.Test });
        orders.Items.Add(pays);
        // The Check function throws "expected 10, got 0" when it runs, so Pays fails.
        var check = Function.CreateNew(typeof(FailFunctionProvider), solution);
        check.Name = "Check";
        pays.Functions.Add(check);

        using var loadContextProvider = new PackageLoadContextProvider();
        var dependencyManager = new SolutionDependencyManager(packages, context, loadContextProvider, null, null);
        // The fixture constructor cannot be async, so the restore is waited on synchronously.
        dependencyManager.ResetAndUsePackagesAsync(dependencies, null, CancellationToken.None).GetAwaiter().GetResult();
        // The plugin manager and the dependency manager share one load context provider and one
        // packages folder.
        new SolutionWriter(Folder, new Secrets(), new PluginManager(packages, context, loadContextProvider), dependencyManager, context).Save(solution);
    }

    public string Folder { get; } = Directory.CreateTempSubdirectory("Shop").FullName;

    public void Dispose() => Directory.Delete(Folder, true);

    /// <summary>
    /// Packs the solution dependency assembly holding the type, as the solution dependencies are
    /// published, and adds it to the packages folder.
    /// </summary>
    private static PackageIdentity AddSolutionDependencyPackage(Type type, string packages, IApplicationContext context)
    {
        // The package id is the assembly's name, and the same name is used for the dll inside the
        // package.
        var id = type.Assembly.GetName().Name;
        // The target framework comes from the framework the test process runs on.
        var framework = NuGetFramework.ParseFrameworkName(context.Info.FrameworkVersion.FullName, DefaultFrameworkNameProvider.Instance);
        var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse("1.0.0"), Description = id };
        builder.Authors.Add("Tests");
        // This tag marks the package as a solution dependency.
        builder.Tags.Add("Beltaro6_SolutionDependency");
        // An empty dependency group declares the framework with no package dependencies.
        builder.DependencyGroups.Add(new PackageDependencyGroup(framework, []));
        // The built assembly is placed under lib/<short framework folder>/<id>.dll.
        builder.Files.Add(new PhysicalPackageFile { SourcePath = type.Assembly.Location, TargetPath = $"lib/{framework.GetShortFolderName()}/{id}.dll" });
        // Each .nupkg is written to its own temporary folder, which is deleted once it has been
        // added to the feed.
        var nupkg = Path.Combine(Directory.CreateTempSubdirectory("package").FullName, $"{id}.1.0.0.nupkg");
        using (var stream = File.Create(nupkg))
            builder.Save(stream);
        var extraction = new PackageExtractionContext(PackageSaveMode.Defaultv3, XmlDocFileSaveMode.None, ClientPolicyContext.GetClientPolicy(NullSettings.Instance, NullLogger.Instance), NullLogger.Instance);
        // Adds the package to the packages folder as an offline feed, so nothing has to be fetched
        // from a feed.
        OfflineFeedUtility.AddPackageToSource(new OfflineFeedAddContext(nupkg, packages, NullLogger.Instance, true, false, false, extraction), CancellationToken.None).GetAwaiter().GetResult();
        Directory.Delete(Path.GetDirectoryName(nupkg), true);
        // Every package gets version 1.0.0, the version set on the builder.
        return new PackageIdentity(id, builder.Version);
    }
}

/// <summary>
/// The test runner started as from the command line on the folder "Shop".
/// </summary>
public class ProgramTests(ShopFolder shop) : IClassFixture<ShopFolder>
{
    /// <summary>
    /// Redirects Console.Out and Console.Error to string writers for one call to Main, and returns
    /// the exit code with both texts.
    /// </summary>
    private (int ExitCode, string Output, string Error) Run(params string[] args)
    {
        var (output, error) = (new StringWriter(), new StringWriter());
        var (standardOutput, standardError) = (System.Console.Out, System.Console.Error);
        System.Console.SetOut(output);
        System.Console.SetError(error);
        try
        {
            // Main is async, so the call blocks until the command finishes.
            var exitCode = Program.Main(args).GetAwaiter().GetResult();
            return (exitCode, output.ToString(), error.ToString());
        }
        finally
        {
            // The standard writers are restored in finally, so a throwing Main does not leave
            // later tests writing into these string writers.
            System.Console.SetOut(standardOutput);
            System.Console.SetError(standardError);
        }
    }

    [Fact]
    public void TheTestListHoldsBothTestsOfTheFixture()
    {
        // The arguments are the command, the output format and the solution folder. The format is
        // given as "text" here and as "Text" in another test.
        var (exitCode, output, _) = Run("testlist", "text", shop.Folder);

        Assert.Equal((int)Result.Success, exitCode);
        // The list holds one qualified path per line, with blank lines dropped.
        Assert.Equal(["Tests.Orders.Creates", "Tests.Orders.Pays"], output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void RunningTheTestsGivesOnePassedAndOneFailedTestAndTheTestFailuresExitCode()
    {
        var (exitCode, output, _) = Run("RunTests", "JSON", shop.Folder);

        // One failing test gives the TestFailures exit code, not Success.
        Assert.Equal((int)Result.TestFailures, exitCode);
        var result = JObject.Parse(output);
        // Two test cases in total, one passed (Creates) and one failed (Pays).
        Assert.Equal((2, 1, 1), ((int)result["TotalTestCaseCount"], (int)result["PassedTestCaseCount"], (int)result["FailedTestCaseCount"]));
        // The "$values" level comes from how the JSON writes its collections. Single asserts one
        // sub-folder result with one failed test.
        var failed = Assert.Single(Assert.Single(result["TestProjectResult"]["SubFolderResults"])["FailedTests"]["$values"]);
        Assert.Equal("Tests.Orders.Pays", (string)failed["QualifiedPath"]);
        // The failure message is the text thrown by FailFunctionProvider's code.
        Assert.Equal("expected 10, got 0", (string)Assert.Single(failed["Failures"])["Message"]);
    }

    [Fact]
    public void ATestPathThatMatchesNothingFindsNoTests()
    {
        // The fourth argument limits the run to a test path that exists nowhere in the solution.
        var (exitCode, output, _) = Run("RunTests", "Text", shop.Folder, "Tests.Missing");

        Assert.Equal((int)Result.NoTestsFound, exitCode);
        Assert.Contains("Test path Tests.Missing does not indicate a test function or a folder which contains tests.", output);
    }

    [Fact]
    public void RunningTheTestsWithEventsReportsTheResultOfEveryEndEvent()
    {
        var (exitCode, output, error) = Run("RunTestEvents", "JSON", shop.Folder);

        // The error text is passed as the assertion message, so a failure shows what the runner
        // wrote to standard error.
        Assert.True(exitCode == (int)Result.TestFailures, error);
        var result = JObject.Parse(output);
        Assert.Equal(2, (int)result["TestListResult"]["TotalTestCaseCount"]);
        Assert.Equal("Tests", (string)Assert.Single(result["TestProjectResults"])["QualifiedPath"]);
        Assert.Equal("Tests.Orders", (string)Assert.Single(result["TestFixtureResults"])["QualifiedPath"]);
        // Orders is reported as a fixture, so there are no plain folder results.
        Assert.Empty(result["FolderResults"]);
        // The test results follow the order of the tests in the fixture.
        Assert.Equal(["Tests.Orders.Creates", "Tests.Orders.Pays"], result["TestResults"].Select(test => (string)test["QualifiedPath"]));
    }

    [Fact]
    public void AnUnknownCommandIsAnError()
    {
        var (exitCode, output, error) = Run("RunAll", "Text", shop.Folder);

        Assert.Equal((int)Result.Error, exitCode);
        Assert.Empty(output);
        // An unknown command writes nothing to standard output and names the command in its error.
        Assert.StartsWith("Unknown Command \"RunAll\"", error);
    }
}
