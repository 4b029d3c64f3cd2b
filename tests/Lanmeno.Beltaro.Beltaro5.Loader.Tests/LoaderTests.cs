/*
 * Builds a small solution from the designer's types and saves it to a solution file through the
 * persistence Store. It then runs the Loader assembly's entry point on that file and reads the
 * JSON it writes back. The checks cover the processes, the function type and property values in
 * each, and the settings. Every path lives in one temporary folder per test: the packages folder,
 * the solution file and the result file.
 */
using System.Text.Json;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Components.Standard;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Xunit;

namespace Lanmeno.Beltaro.Beltaro5.Loader.Tests
{
    public class LoaderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("loader").FullName;

        /// <summary>
        /// The folder is deleted recursively, which also removes the solution file, the packages
        /// folder and the converted result.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A type named as the previous version stored it: its assembly version is not the one here.
        /// </summary>
        private const string StoredTypeName = "Lanmeno.Beltaro.Components.Standard.DoWhileShared+DoWhileConditionType, Lanmeno.Beltaro.Components.Standard, Version=5.0.0.0, Culture=neutral, PublicKeyToken=null";

        /// <summary>
        /// A project with a folder, a process in each with a built-in function whose property is
        /// set, and settings, saved as the previous version saves a solution.
        /// </summary>
        private string SaveSolution()
        {
            var solution = new Solution("Orders");
            var project = new Project("Orders");
            solution.Projects.Add(project);
            var imports = new Folder("Imports");
            project.Items.Add(imports);
            var import = new Process("Import");
            imports.Items.Add(import);
            var export = new Process("Export");
            project.Items.Add(export);
            import.Functions.Add(CreateFunction<DoWhile>("Repeat", "Test", DoWhileShared.DoWhileConditionType.After));
            export.Functions.Add(CreateFunction<AddToList>("Add", "Value", "Order"));
            solution.Settings.Add(new Setting("Region", TypeReference.Create(typeof(string)), "EU", false));
            solution.Settings.Add(new Setting("Condition", new CompiledTypeReference(StoredTypeName, false), "After", false));

            var context = new ApplicationContext("Designer", null);
            // The manager uses a packages folder under the temporary folder, and the Loader is
            // later handed that same path. It is passed to SaveCompleteSolution together with the
            // context.
            var componentManager = ComponentManager.Initialize(Path.Combine(folder, "packages"), context);
            componentManager.UseBuiltInComponents();
            var solutionFilePath = Path.Combine(folder, "Orders.lsoz");
            using var beltaroFile = Factory.Open(solutionFilePath);
            // The file is backed up and recreated before the transaction starts. The save is then
            // committed before returning, and the using disposes the file before the Loader opens
            // it.
            beltaroFile.BackupOldAndCreateNew();
            beltaroFile.StartTransaction();
            new Store(beltaroFile).SaveCompleteSolution(solution, componentManager, context);
            beltaroFile.CommitTransaction();
            return solutionFilePath;
        }

        /// <summary>
        /// Sets one property through a designer made for this very function, then stores the
        /// designer's function data back on the function, so the saved data carries the value.
        /// </summary>
        private static Function CreateFunction<T>(string name, string propertyId, object value)
        {
            var function = new Function(name, typeof(T).AssemblyQualifiedName);
            var designer = function.CreateDesigner(new DesignerContext(function));
            designer.Properties[propertyId].Value = value;
            function.SetData(designer.GetFunctionData());
            return function;
        }

        [Fact]
        public void TheLoaderWritesBothProcessesWithTheirFunctionsAndTheSettings()
        {
            var solutionFilePath = SaveSolution();
            var resultFilePath = Path.Combine(folder, "Orders.converted");

            // Main's arguments are the solution file, the packages folder and the result path.
            // Invoke takes an object array whose single element is that string array, and it
            // returns the exit code boxed.
            var exitCode = System.Reflection.Assembly.Load("Lanmeno.Beltaro.Beltaro5.Loader").EntryPoint.Invoke(null, [new[] { solutionFilePath, Path.Combine(folder, "packages"), resultFilePath }]);

            Assert.Equal(0, exitCode);
            var solution = JsonDocument.Parse(File.ReadAllText(resultFilePath)).RootElement.GetProperty("Solution");
            // Keys each process by name and takes its first function. ToDictionary throws on a
            // repeated name, so each process must appear once in the flat Processes array.
            var functions = solution.GetProperty("Processes").EnumerateArray()
                .Select(p => (Process: p.GetProperty("Name").GetString(), Function: p.GetProperty("Functions")[0]))
                .ToDictionary(p => p.Process, p => p.Function);
            // Order sorts the names, so the order in which the loader writes processes does not
            // affect the test.
            Assert.Equal(["Export", "Import"], functions.Keys.Order());
            Assert.Equal(typeof(DoWhile).FullName, functions["Import"].GetProperty("TypeFullName").GetString());
            // The enum property is written as its number: After is compared as its int value.
            Assert.Equal((int)DoWhileShared.DoWhileConditionType.After, GetValue(functions["Import"], "Test").GetInt32());
            Assert.Equal(typeof(AddToList).FullName, functions["Export"].GetProperty("TypeFullName").GetString());
            Assert.Equal("Order", GetValue(functions["Export"], "Value").GetString());
            var settings = solution.GetProperty("Settings").EnumerateArray().ToDictionary(s => s.GetProperty("Name").GetString());
            Assert.Equal("EU", settings["Region"].GetProperty("Value").GetString());
            Assert.Equal(StoredTypeName, settings["Condition"].GetProperty("TypeReference").GetProperty("TypeName").GetString());
        }

        /// <summary>
        /// Single throws unless exactly one property under Data.Properties has the id; the stored
        /// value is nested as Value.Value.
        /// </summary>
        private static JsonElement GetValue(JsonElement function, string propertyId) =>
            function.GetProperty("Data").GetProperty("Properties").EnumerateArray()
                .Single(p => p.GetProperty("Id").GetString() == propertyId).GetProperty("Value").GetProperty("Value");
    }
}
