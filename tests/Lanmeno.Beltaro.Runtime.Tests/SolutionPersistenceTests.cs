/*
 * Round-trips a solution through the designer's writer and reader. CreateSolution builds two
 * settings, one of them secret, and a folder holding a process with one NoteFunction; Save writes
 * the solution with a secret store and a fresh plugin manager, and SolutionReader loads it back
 * with the same store. The second test rewrites the saved version number to 9 to check that an
 * older solution is updated in a copy while its files stay as they were.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;
using Lanmeno.Beltaro.SolutionDependencies.Tests;
using Xunit;

namespace Lanmeno.Beltaro.Runtime.Tests
{
    /// <summary>
    /// A plugin function with no properties, standing in for the functions that plugins bring.
    /// </summary>
    public sealed class NoteFunction : FunctionProvider
    {
        /// <summary>
        /// The two overloads create a designer for a new function and rebuild one from saved data.
        /// </summary>
        public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context) => new Designer(context);

        public override IFunctionDesigner CreateDesigner(IFunctionData data, IFunctionDesignerContext context) => new Designer(data, context);

        private sealed class Designer : FunctionDesigner
        {
            public Designer(IFunctionDesignerContext context) : base(context) { }

            public Designer(IFunctionData data, IFunctionDesignerContext context) : base(data, context) { }
        }
    }

    public class SolutionPersistenceTests : IDisposable
    {
        /// <summary>
        /// Keeps secret setting values as the designer's secret store does: encrypted for the
        /// current user.
        /// </summary>
        private sealed class SecretStore : ISecretLoader, ISecretSaver
        {
            /// <summary>
            /// Keyed by secret name; Save overwrites an existing name, and Load throws
            /// KeyNotFoundException for a name that was never saved.
            /// </summary>
            private readonly Dictionary<string, byte[]> secrets = new();

            /// <summary>
            /// No entropy is used, so Load needs only the name and the same user.
            /// </summary>
            public void Save(string name, string value) =>
                secrets[name] = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);

            public string Load(string name) =>
                Encoding.UTF8.GetString(ProtectedData.Unprotect(secrets[name], null, DataProtectionScope.CurrentUser));
        }

        private readonly string folder = Directory.CreateTempSubdirectory("solution").FullName;
        private readonly SecretStore secrets = new();

        public SolutionPersistenceTests()
        {
            // Runs before every test, since xUnit builds a new instance for each test.
            SolutionDependencyServices.Register();
        }

        public void Dispose() => Directory.Delete(folder, true);

        private (Solution Solution, Process Process, Function Function) CreateSolution()
        {
            var solution = new Solution("Orders");
            solution.Settings.Add(new Setting("Region", null, "EU", false));
            // The last argument marks ApiKey as secret, and the read-back expects both its value
            // and its flag.
            solution.Settings.Add(new Setting("ApiKey", null, "s3cret", true));
            var process = new Process("Import");
            var function = new Function("Note", typeof(NoteFunction));
            process.Functions.Add(function);
            var folderItem = new Folder("Jobs");
            folderItem.Items.Add(process);
            // The process sits inside a folder, so the read-back checks that AllProcesses finds
            // processes nested in folders.
            solution.Items.Add(folderItem);
            // The function is given its designer's data before saving, so it has data to write.
            function.SetData(function.CreateDesigner(new FunctionDesignerContext(solution, function)).GetFunctionData());
            return (solution, process, function);
        }

        /// <summary>
        /// Saves the solution as the designer does and returns the path of its solution file.
        /// </summary>
        private string Save(Solution solution)
        {
            var context = new ApplicationContext("Designer", null);
            using var loadContextProvider = new PackageLoadContextProvider();
            var packagesPath = Path.Combine(folder, "packages");
            var dependencyManager = new SolutionDependencyManager(packagesPath, context, loadContextProvider, null, null);
            var solutionFolder = Path.Combine(folder, solution.Name);
            // The solution is written into a folder named after it, with the dependency manager
            // and the plugin manager on the same packages path.
            new SolutionWriter(solutionFolder, secrets, CreatePluginManager(), dependencyManager, context).Save(solution);
            // Single throws unless the writer produced exactly one .solution file.
            return Directory.GetFiles(solutionFolder, "*.solution").Single();
        }

        private PluginManager CreatePluginManager() =>
            new PluginManager(Path.Combine(folder, "packages"), new ApplicationContext("Designer", null), new PackageLoadContextProvider());

        [Fact]
        public async Task ASavedSolutionIsReadBackWithItsProcessesFunctionsAndSettings()
        {
            var (solution, process, function) = CreateSolution();

            var solutionFile = Save(solution);
            // The reader gets the same secret store that the writer used.
            var (loaded, dataErrors) = await new SolutionReader(solutionFile, secrets, CreatePluginManager()).LoadAsync(null, CancellationToken.None);

            Assert.Empty(dataErrors);
            var loadedProcess = Assert.Single(loaded.AllProcesses);
            Assert.Equal((process.Id, "Import"), (loadedProcess.Id, loadedProcess.Name));
            var loadedFunction = Assert.Single(loadedProcess.Functions);
            Assert.Equal((function.Id, "Note", typeof(NoteFunction)), (loadedFunction.Id, loadedFunction.Name, loadedFunction.GetComponentType()));
            // Settings come back in the order they were added, with the secret value restored.
            Assert.Equal(new[] { ("Region", "EU", false), ("ApiKey", "s3cret", true) },
                loaded.Settings.Select(s => (s.Name, s.Value, s.Secret)));
        }

        [Fact]
        public async Task ASolutionOfAnOlderVersionIsUpdatedInACopyAndLoaded()
        {
            var solutionFile = Save(CreateSolution().Solution);
            // The pattern depends on the saved JSON having one space after the colon; if nothing
            // matches, Replace returns the text unchanged, and the next assertion catches that.
            var version9 = Regex.Replace(File.ReadAllText(solutionFile), @"""SolutionVersion"": \d+", @"""SolutionVersion"": 9");
            Assert.Contains(@"""SolutionVersion"": 9", version9);
            File.WriteAllText(solutionFile, version9);

            var (loaded, dataErrors) = await new SolutionReader(solutionFile, secrets, CreatePluginManager()).LoadAsync(null, CancellationToken.None);

            Assert.Empty(dataErrors);
            Assert.Equal("Import", Assert.Single(loaded.AllProcesses).Name);
            // The original files stay as they were; the update ran in a copy that is removed.
            Assert.Equal(version9, File.ReadAllText(solutionFile));
            // The copy is looked for in a .updating folder beside the solution file.
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(solutionFile), ".updating")));
        }
    }
}
