/*
 * Tests TestList compiling, running and serializing test results, using SolutionCompiler.
 * SolutionCompiler implements the compiler, the compiled-solution factory, the compiled solution
 * and the process info itself. It registers itself with the resolver for every type it implements.
 * Compile stores the solution and calls TestList.CompileSolution, which leads to CompileSolution
 * (copy an assembly as Shop.dll and keep the resources) and then Create (return this). Each run
 * ends in ExecuteProcess, which maps the process id to its name, records it in Runs, and returns
 * the outcome set for that name. One test swaps in the real compiler from the solution
 * dependencies instead.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using Lanmeno.Beltaro.SolutionDependencies.Types;
using Lanmeno.Beltaro.TestRunner.Api.Domain;
using Lanmeno.Beltaro.TestRunner.Api.Serialization.Json;
using Lanmeno.Beltaro.TestRunner.Api.Serialization.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Folder = Lanmeno.Beltaro.Domain.Folder;
using Process = Lanmeno.Beltaro.Domain.Process;
using Solution = Lanmeno.Beltaro.Domain.Solution;
using TestProject = Lanmeno.Beltaro.Domain.TestProject;

namespace Lanmeno.Beltaro.TestRunner.Tests
{
    /// <summary>
    /// Stands in for the solution compiler that the test runner resolves (parts 049/050): it writes
    /// one assembly named after the solution, keeps the resources the runner embeds, and runs each
    /// process by giving the outcome set for its name (success otherwise).
    /// </summary>
    internal sealed class SolutionCompiler : ICompiler, ICompiledSolutionFactory, ICompiledSolution, IProcessInfo, ISettingReferenceExtractor
    {
        /// <summary>
        /// Outcomes are keyed by process name, not Id. An entry "Pays" makes every process named
        /// Pays return that outcome.
        /// </summary>
        private readonly Dictionary<string, ProcessOutcome> outcomes;
        /// <summary>
        /// Filled by CompileSolution. GetResource reads from it, so it throws if no compile
        /// happened or the key was not embedded.
        /// </summary>
        private IReadOnlyDictionary<string, object> resources;
        /// <summary>
        /// Set by Compile before compiling. ExecuteProcess needs it to turn a process id into a
        /// name.
        /// </summary>
        private Solution solution;

        /// <summary>
        /// The resolver goes to this compiler for what it implements and to the solution dependency
        /// types (names, type references) for the rest, as the programs register them.
        /// </summary>
        public SolutionCompiler(Dictionary<string, ProcessOutcome> outcomes)
        {
            this.outcomes = outcomes;
            // Types that this object does not implement come from the solution dependency types
            // and the TypeRegister assembly.
            var types = DependencyRegistration.Create([typeof(TypeReferenceFactory).Assembly, typeof(TypeRegister).Assembly]);
            // The resolver is process-wide, so the most recently built SolutionCompiler answers
            // every request. Each test therefore builds its own before compiling.
            Resolver.SetRegistration(type => type.IsInstanceOfType(this) ? this : types.GetInstance(type));
        }

        /// <summary>
        /// The names of the executed processes, in the order they ran, including set ups and tear
        /// downs.
        /// </summary>
        public List<string> Runs { get; } = new();

        public string CompileSolution(CompilerParams compilerParams)
        {
            resources = compilerParams.ResourcesToEmbed;
            // The output file name is fixed as Shop.dll, which matches the solution name used in
            // these tests. The file copied is the ICompiler interface assembly.
            File.Copy(typeof(ICompiler).Assembly.Location, Path.Combine(compilerParams.BuildDir, "Shop.dll"));
            return null;
        }

        public string CompileProcess(string processId, CompilerParams compilerParams) => throw new NotSupportedException();
        public string CompileService(string serviceId, CompilerParams compilerParams) => throw new NotSupportedException();

        /// <summary>
        /// Every argument is ignored. The compiled solution is this same object, sharing its
        /// outcomes, resources and Runs.
        /// </summary>
        public ICompiledSolution Create(Assembly assembly, ISettings settings, IExecutionContextFactory executionContextFactory,
            IServiceContextFactory serviceContextFactory, Func<Lanmeno.Beltaro.Interfaces.Plugin.Runtime.IServiceContext, Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IServiceContext> createServiceContext) => this;

        public ProcessOutcome ExecuteProcess(string processId, IReadOnlyDictionary<string, object> parameters, IProcessContextFactory processContextFactory)
        {
            // Single throws if the id matches no process, or more than one, in the stored
            // solution.
            var name = solution.AllProcesses.Single(process => process.Id == processId).Name;
            Runs.Add(name);
            // A name with no configured outcome gets null from GetValueOrDefault and so succeeds.
            return outcomes.GetValueOrDefault(name) ?? ProcessOutcome.Success();
        }

        public void StartService(string serviceId) => throw new NotSupportedException();
        public void StopService(string serviceId) => throw new NotSupportedException();
        public bool IsServiceRunning(string serviceId) => false;
        public IProcessInfo GetProcessInfo(string processId) => this;
        public IReadOnlyDictionary<string, Type> ParameterInfo { get; } = new Dictionary<string, Type>();
        public Type ResultType => null;
        public T GetResource<T>(string key) => (T)resources[key];
        public void UpdateSettings(ISettings newSettings) => throw new NotSupportedException();
        public IReadOnlyList<SettingReference> ExtractReferences(string settingValue) => [];

        /// <summary>
        /// Compiles the solution into a new test list, as the designer's test explorer does.
        /// </summary>
        public TestList Compile(Solution solution, string binariesDirectory)
        {
            // The solution must be stored before CompileSolution, since processes run against this
            // field.
            this.solution = solution;
            var testList = new TestList(new ApplicationContext("Designer", null));
            // The second argument is passed as an empty collection.
            testList.CompileSolution(solution, [], binariesDirectory);
            return testList;
        }
    }

    public class TestListTests : IDisposable
    {
        private static readonly string NL = Environment.NewLine;
        private readonly string folder = Directory.CreateTempSubdirectory("testrunner").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Shop: test project Tests holding folder Orders (a set up and the tests Creates and Pays,
        /// plus the given processes) and folder Notes, which holds no test.
        /// </summary>
        private static Solution CreateSolution(params Process[] orderProcesses)
        {
            var solution = new Solution("Shop");
            var tests = new TestProject("Tests");
            var orders = new Folder("Orders");
            var notes = new Folder("Notes");
            solution.Items.Add(tests);
            tests.Items.Add(orders);
            tests.Items.Add(notes);
            orders.Items.Add(new Process("Login") { ProcessType = ProcessType.SetUp });
            orders.Items.Add(new Process("Creates") { ProcessType = ProcessType.Test });
            orders.Items.Add(new Process("Pays") { ProcessType = ProcessType.Test });
            foreach (var process in orderProcesses)
                orders.Items.Add(process);
            notes.Items.Add(new Process("Helper"));
            return solution;
        }

        /// <summary>
        /// Any run of non-space characters followed by " seconds" becomes "N seconds", so "0.0123
        /// seconds" reads "N seconds" and the text can be compared exactly.
        /// </summary>
        private static string WithoutDurations(string text) => Regex.Replace(text, @"[^ ]+ seconds", "N seconds");

        [Fact]
        public void TheTestListOfACompiledSolutionHoldsItsTestProjectFixturesAndTestCases()
        {
            // No outcomes are set, so every process succeeds.
            var compiler = new SolutionCompiler(new());
            using var testList = compiler.Compile(CreateSolution(), folder);

            var json = JObject.Parse(testList.ToJson(true));

            Assert.Equal("Shop", (string)json["SolutionName"]);
            // Only Creates and Pays count. Login is a set up, and Helper in Notes is not a test.
            Assert.Equal(2, (int)json["TotalTestCaseCount"]);
            var testProject = json["TestProject"];
            Assert.Equal(("Tests", "Tests"), ((string)testProject["Name"], (string)testProject["QualifiedPath"]));
            // Notes holds no test, so only Orders is listed; set ups and parents are left out.
            var fixture = Assert.Single(testProject["SubFolders"]["$values"]);
            Assert.Equal(("TestFixture", "Tests.Orders"), ((string)fixture["$type"], (string)fixture["QualifiedPath"]));
            // Test cases are listed by qualified path, in their order in the folder.
            Assert.Equal(new[] { "Tests.Orders.Creates", "Tests.Orders.Pays" }, fixture["TestCases"]["$values"].Select(testCase => (string)testCase["QualifiedPath"]));
            Assert.DoesNotContain("ParentFolder", json.ToString());
            Assert.DoesNotContain("SetUps", json.ToString());
        }

        [Fact]
        public void ATestRunWithAFailureAndAPathErrorIsReportedAsTextAndJson()
        {
            // The failure names the function that failed and carries the message that the report
            // shows.
            var failure = ProcessOutcome.Failure("Shop.Tests.Orders.Pays.Check", new Exception("Check Shop.Tests.Orders.Pays: expected 10, got 0"));
            // Only Pays is given a failing outcome. Login and Creates succeed.
            var compiler = new SolutionCompiler(new() { ["Pays"] = failure });
            using var testList = compiler.Compile(CreateSolution(), folder);

            // One path is the Orders fixture, which expands to its two tests. The other matches
            // nothing and is reported as a path error.
            var result = testList.RunTests(["Tests.Orders", "Tests.Missing"]);

            // The set up runs before each test.
            Assert.Equal(new[] { "Login", "Creates", "Login", "Pays" }, compiler.Runs);
            // The text names the expanded test paths, and reports the path error before the
            // failure. The failure message comes out without the "Shop." prefix and with a line
            // break after the colon.
            Assert.Equal(
                $"{NL}Test run result for solution Shop, {NL}at test path/s Tests.Orders.Creates, {NL}Tests.Orders.Pays:" +
                $"{NL}Total tests: 2. Tests passed: 1. Tests failed: 1." +
                $"{NL}Solution start duration: N seconds. Test run duration: N seconds." +
                $"{NL}{NL}Test path errors were found:{NL}Test path Tests.Missing does not indicate a test function or a folder which contains tests." +
                $"{NL}{NL}Test Tests.Orders.Pays failed:{NL}Check Tests.Orders.Pays: {NL}expected 10, got 0",
                WithoutDurations(result.ToText()));
            var json = JObject.Parse(result.ToJson());
            Assert.Equal(1, (int)json["FailedTestCaseCount"]);
            var fixture = Assert.Single(json["TestProjectResult"]["SubFolderResults"]);
            Assert.Equal("TestFixtureResult", (string)fixture["$type"]);
            var failed = Assert.Single(fixture["FailedTests"]["$values"]);
            // The failed function's name is also reported without the "Shop." prefix.
            Assert.Equal("Tests.Orders.Pays.Check", (string)Assert.Single(failed["Failures"])["FailedFunctionName"]);
        }

        [Fact]
        public void ATestRunOfTheSolutionCompiledByTheSolutionCompilerNamesTheSolution()
        {
            // Replaces the resolver registration, so the real compiler is used instead of any
            // SolutionCompiler registered earlier.
            Resolver.SetRegistration(DependencyRegistration.Create([typeof(TypeReferenceFactory).Assembly,
                typeof(SolutionDependencies.Compilation.Compiler).Assembly, typeof(TypeRegister).Assembly]).GetInstance);
            using var testList = new TestList(new ApplicationContext("Designer", null));
            testList.CompileSolution(CreateSolution(), [], folder);

            // With no paths, every test runs. Creates and Pays have no functions, so both pass.
            var result = testList.RunTests();

            Assert.Equal(2, result.PassedTestCaseCount);
            // With no paths given, the header has no "at test path/s" part and ends at the
            // solution name.
            Assert.StartsWith($"{NL}Test run result for solution Shop:", result.ToText());
        }

        [Fact]
        public void AFailedOneTimeSetUpFailsTheFixturesTestsWithoutRunningThemAndIsReportedOnce()
        {
            // The one-time set up Prepare is made to fail with "No database".
            var failure = ProcessOutcome.Failure("Shop.Tests.Orders.Prepare.Connect", new Exception("No database"));
            var compiler = new SolutionCompiler(new() { ["Prepare"] = failure });
            var prepare = new Process("Prepare") { ProcessType = ProcessType.OneTimeSetUp };
            var finish = new Process("Finish") { ProcessType = ProcessType.OneTimeTearDown };
            using var testList = compiler.Compile(CreateSolution(prepare, finish), folder);

            var result = testList.RunTests();

            // The tear down still runs; no set up or test does.
            Assert.Equal(new[] { "Prepare", "Finish" }, compiler.Runs);
            // Both tests count as failed even though neither ran.
            Assert.Equal((2, 0, 2), (result.TotalTestCaseCount, result.PassedTestCaseCount, result.FailedTestCaseCount));
            // The set up failure appears once in the text, as a fixture set up failure, not once
            // for each test.
            Assert.EndsWith(
                $"Tests failed: 2.{NL}Solution start duration: N seconds. Test run duration: N seconds." +
                $"{NL}{NL}Fixture set up Tests.Orders.Prepare failed:{NL}No database",
                WithoutDurations(result.ToText()));
        }
    }
}
