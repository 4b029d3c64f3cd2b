/*
 * Checks that version 5 solutions are converted into the newer folder-based solution and that the
 * result reads back through SolutionReader. Every test works in its own temporary folder, which
 * Dispose deletes with all its contents. One test deserializes a loader result and saves it
 * through Beltaro6Manager, using a plugin loaded from copied assemblies. Two tests build a .lsoz
 * file with CreateSolutionFile and run the converter's entry point on it, then check either the
 * written .solution file or the log and the missing output. The last two tests cover old type
 * names and the cleanup of package folders.
 */
using System.Diagnostics;
using System.Text.Json;
using Lanmeno.Beltaro.Beltaro5.Data;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Convert.Api;
using Lanmeno.Beltaro.Convert.Api.Converters;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Xunit;

namespace Lanmeno.Beltaro.Converter.Tests
{
    public class ConverterTests : IDisposable
    {
        /// <summary>
        /// Keeps every message with its level in a list instead of writing it anywhere, so Dispose
        /// has nothing to release.
        /// </summary>
        private sealed class Logger : Convert.Api.Logging.ILogger
        {
            public List<(string Message, TraceLevel Level)> Messages { get; } = new();
            public void Log(string message, TraceLevel level) => Messages.Add((message, level));
            public void Dispose() { }
        }

        /// <summary>
        /// Any secret lookup throws KeyNotFoundException naming the secret. The settings in these
        /// tests are not secret.
        /// </summary>
        private sealed class Secrets : ISecretLoader
        {
            public string Load(string name) => throw new KeyNotFoundException(name);
        }

        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own folder with
        /// the prefix "converter".
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("converter").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// What the Beltaro 5 loader writes: a process with a command line function whose command
        /// holds a value, and a setting.
        /// </summary>
        private const string LoaderResult = """
            {"Success": true, "Solution": {"Name": "Orders",
              "Settings": [{"Name": "Region", "Value": "EU", "Secret": false}],
              "Processes": [{"Id": "P1", "Name": "Import", "Functions": [{"Name": "Run",
                "TypeFullName": "Lanmeno.Beltaro.Components.Utilities.CommandLine",
                "Data": {"Properties": [{"Id": "Command", "ValueUsage": "Static", "IsVisible": true,
                  "TypeReference": {"TypeName": "System.String, mscorlib"},
                  "Value": {"$type": "System.String, mscorlib", "Value": "dir /b"}}]}}]}]}}
            """;

        /// <summary>
        /// Starts from the loader's JSON and goes straight to the save step. The old component type
        /// name must come back as the Provider class of this test project, keeping its Command
        /// value and the Region setting.
        /// </summary>
        [Fact]
        public async Task ABeltaro5SolutionIsSavedAsASolutionThatReadsBackWithItsFunctionValueAndSetting()
        {
            var options = new JsonSerializerOptions();
            // The property Value in LoaderResult is an object with "$type" and "Value" fields. The
            // test relies on this converter to read that shape, since a later assert expects the
            // bare string "dir /b".
            options.Converters.Add(new JsonPropertyDataValueConverter());
            var solution = JsonSerializer.Deserialize<LoadResult>(LoaderResult, options).Solution;
            // This one context goes to the plugin manager, the dependency manager and the save, so
            // they all work against the same application context.
            var context = new ApplicationContext("Designer", null);
            // The plugin manager and the dependency manager share this provider. It is disposed
            // when the test ends.
            using var loadContextProvider = new PackageLoadContextProvider();
            var pluginManager = await CreatePluginManagerAsync(context, loadContextProvider);
            var solutionFolder = Path.Combine(folder, "Orders");

            // The dependency manager uses the same packages folder that holds the copied plugin.
            Beltaro6Manager.SaveSolution(solution, solutionFolder, new Logger(), context, pluginManager,
                new SolutionDependencyManager(Path.Combine(folder, "packages"), context, loadContextProvider, null, null));
            // Single fails the test if the save wrote no .solution file, or more than one.
            var solutionFile = Directory.GetFiles(solutionFolder, "*.solution").Single();
            // The reader gets the same plugin manager that already has the plugin package in use,
            // so it has that plugin available when it meets the function.
            var (loaded, dataErrors) = await new SolutionReader(solutionFile, new Secrets(), pluginManager).LoadAsync(null, CancellationToken.None);

            Assert.Empty(dataErrors);
            var process = Assert.Single(loaded.AllProcesses);
            var function = Assert.Single(process.Functions);
            // The old component name must map to the Provider class defined in the plugin
            // namespace of this test project.
            Assert.Equal(("Import", "Run", "Lanmeno.Beltaro.Plugins.Utilities.CommandLine.Provider"),
                (process.Name, function.Name, function.GetComponentType().FullName));
            // The Command value must come back as the plain string, without the $type wrapper it
            // had in the JSON.
            Assert.Equal("dir /b", Assert.Single(function.Data.Properties, p => p.Id == "Command").Value);
            Assert.Equal(("Region", "EU", false), Assert.Single(loaded.Settings.Select(s => (s.Name, s.Value, s.Secret))));
        }

        /// <summary>
        /// The plugin is loaded from a folder in the package folder holding this test assembly and
        /// the SDK it builds on, as a plugin being debugged is from its build folder, so no feed is
        /// needed.
        /// </summary>
        private async Task<PluginManager> CreatePluginManagerAsync(ApplicationContext context, PackageLoadContextProvider loadContextProvider)
        {
            // Copies the assembly that holds Provider and the SDK assembly into packages/plugin,
            // so the folder looks like a plugin's build output.
            var pluginFolder = Directory.CreateDirectory(Path.Combine(folder, "packages", "plugin")).FullName;
            foreach (var assembly in new[] { typeof(Plugins.Utilities.CommandLine.Provider).Assembly.Location, typeof(Sdk.Core.BeltaroFunctionProvider.FunctionProvider).Assembly.Location })
                File.Copy(assembly, Path.Combine(pluginFolder, Path.GetFileName(assembly)));
            // The debug arguments name the package id and its folder, and the host's plugin
            // version from the context goes with them.
            var plugin = DebugPluginPackage.CreateFromArguments(
                ["-debugPackageId", "Lanmeno.Beltaro.Plugins.Utilities", "-debugPackageDirectory", pluginFolder], context.Info.PluginVersion);
            var pluginManager = new PluginManager(Path.Combine(folder, "packages"), context, loadContextProvider, debugPluginPackage: plugin);
            // The package is put into use before the manager is returned, because the save and the
            // read that follow both need the plugin's function type.
            await pluginManager.UsePackageAsync(plugin.Identity, null, CancellationToken.None);
            return pluginManager;
        }

        /// <summary>
        /// A Beltaro 5 file as the previous version stores it: a project with a folder, a process in
        /// each, a custom type and a setting, and no functions unless a function row is given.
        /// </summary>
        private string CreateSolutionFile(params Persistence.Model.Beltaro5.Function[] functions)
        {
            // Type references in the old file are stored as Newtonsoft JSON with object type names
            // included. The string type is serialized once this way and reused by the custom type
            // property and the setting.
            var stringType = Newtonsoft.Json.JsonConvert.SerializeObject(Plugin.Common.Types.TypeReference.Create(typeof(string)),
                new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects });
            var solutionFilePath = Path.Combine(folder, "Orders.lsoz");
            using var beltaroFile = Factory.Open(solutionFilePath);
            beltaroFile.BackupOldAndCreateNew();
            beltaroFile.StartTransaction();
            beltaroFile.AddProject(new Persistence.Model.Project { Id = "P", Name = "Orders" });
            beltaroFile.AddFolder(new Persistence.Model.Beltaro5.Folder { Id = "F", Name = "Imports", ParentId = "P" });
            beltaroFile.AddProcess(new Persistence.Model.Beltaro5.Process { Id = "I", Name = "Import", ParentId = "F" },
                new Persistence.Model.Beltaro5.Process { Id = "E", Name = "Export", ParentId = "P" });
            beltaroFile.AddCustomType(new Persistence.Model.Beltaro5.CustomType { Id = "T", Name = "Order", ParentId = "P" });
            beltaroFile.AddCustomTypeProperty(new Persistence.Model.Beltaro5.CustomTypeProperty { Id = "N", Name = "Number", CustomTypeId = "T", TypeReference = stringType });
            beltaroFile.AddSettings(new Persistence.Model.Beltaro5.Setting { Id = "S", Name = "Region", TypeReference = stringType, Value = "EU" });
            // With no arguments the params array is empty, which gives the function-free file that
            // the conversion test needs.
            beltaroFile.AddFunction(functions);
            beltaroFile.CommitTransaction();
            return solutionFilePath;
        }

        /// <summary>
        /// Runs the converter's own start, as its command line does.
        /// </summary>
        private static int RunConverter(params string[] args) =>
            (int)System.Reflection.Assembly.Load("Lanmeno.Beltaro.Convert.Process").EntryPoint.Invoke(null, [args]);

        [Fact]
        public async Task TheConverterTurnsAFunctionFreeBeltaro5FileIntoAFolderThatReadsBackWithAllItsItems()
        {
            var solutionFolder = Path.Combine(folder, "Orders");

            // The old file goes after -l5 and the output folder after -l6. An exit code of 0 is
            // expected for success.
            Assert.Equal(0, RunConverter("-l5", CreateSolutionFile(), "-l6", solutionFolder));

            var context = new ApplicationContext("Designer", null);
            using var loadContextProvider = new PackageLoadContextProvider();
            // No debug plugin is set up here, because the converted file holds no functions.
            var pluginManager = new PluginManager(Path.Combine(folder, "packages"), context, loadContextProvider);
            var solutionFile = Directory.GetFiles(solutionFolder, "*.solution").Single();
            var (loaded, dataErrors) = await new SolutionReader(solutionFile, new Secrets(), pluginManager).LoadAsync(null, CancellationToken.None);
            Assert.Empty(dataErrors);
            // Order sorts the names so the assert does not depend on read order. Both the process
            // inside the folder and the top-level one must survive.
            Assert.Equal(["Export", "Import"], loaded.AllProcesses.Select(p => p.Name).Order());
            var customType = Assert.Single(loaded.AllCustomTypes);
            // The property's stored string type reference must resolve back to typeof(string).
            Assert.Equal(("Order", "Number", typeof(string)),
                (customType.Name, Assert.Single(customType.Properties).Name, customType.Properties[0].TypeReference.GetUnderlyingType()));
            Assert.Equal(("Region", "EU", false), Assert.Single(loaded.Settings.Select(s => (s.Name, s.Value, s.Secret))));
        }

        [Fact]
        public void AFileWhoseRowsCannotBeReadEndsWithTheLoadersErrorAndNoFolder()
        {
            var solutionFolder = Path.Combine(folder, "Orders");
            var logFile = Path.Combine(folder, "convert.log");
            // The function row sits under process I, and its FunctionData is not valid JSON, so
            // loading the file must fail.
            var solutionFilePath = CreateSolutionFile(new Persistence.Model.Beltaro5.Function
            {
                Id = "X", Name = "Repeat", ParentId = "I", FunctionType = "Lanmeno.Beltaro.Components.Standard.DoWhile, Lanmeno.Beltaro.Components.Standard",
                FunctionData = "{ not function data"
            });

            // Exit code 1 marks the failure. The -log argument sends the converter's messages to
            // the file read by the next assert.
            Assert.Equal(1, RunConverter("-l5", solutionFilePath, "-l6", solutionFolder, "-log", logFile));

            Assert.Contains("Solution loading failed!", File.ReadAllText(logFile));
            // A failed load must leave no output folder behind.
            Assert.False(Directory.Exists(solutionFolder));
        }

        [Fact]
        public void AValueTypeOfBeltaro5IsReadAsTheTypeThatReplacesIt()
        {
            Assert.Equal(typeof(ITypeReference),
                TypeHelpers.GetType("Lanmeno.Beltaro.Plugin.Common.ITypeReference, Lanmeno.Beltaro.Plugin.Common, Version=5.0.0.0"));
        }

        [Fact]
        public void AnIncompletePackageFolderIsDeletedAndACompleteOneKept()
        {
            // Two versions of one package id are created, and only 1.1.0 gets a .nuspec file named
            // after the id. That file is therefore the one difference the helper can go by.
            var incomplete = Directory.CreateDirectory(Path.Combine(folder, "lanmeno.plugin", "1.0.0")).FullName;
            var complete = Directory.CreateDirectory(Path.Combine(folder, "lanmeno.plugin", "1.1.0")).FullName;
            File.WriteAllText(Path.Combine(complete, "lanmeno.plugin.nuspec"), "");

            // The temporary folder is treated as a packages root holding package-id/version
            // folders.
            PackageFolderHelpers.DeleteCorruptPackageFolders(folder);

            Assert.False(Directory.Exists(incomplete));
            Assert.True(Directory.Exists(complete));
        }
    }
}
