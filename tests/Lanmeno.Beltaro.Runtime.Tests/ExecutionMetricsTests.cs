/*
 * Compiles a solution with two processes, one empty and one whose function throws, and runs both.
 * The runs go through a context manager whose process logs feed a metrics manager. The test then
 * checks that the execution summary report counts one failure and one success, both with and
 * without an item criterion. A second test overfills a metrics store and checks that reducing it
 * removes only enough executions to get back under the limit. FailFunction is the plugin that
 * makes the second process fail.
 */
using System.Reflection;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using CompilerParams = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.CompilerParams;
using ICompiler = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.ICompiler;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.Runtime.Metrics;
using Lanmeno.Beltaro.Runtime.Metrics.Reports;
using Lanmeno.Beltaro.Runtime.Sdk;
using Lanmeno.Beltaro.SolutionDependencies.Tests;
using Xunit;
using Process = Lanmeno.Beltaro.Domain.Process;
using Settings = Lanmeno.Beltaro.Runtime.Sdk.Settings;

// The Domain's id generator is not safe across threads (the designer builds solutions on one), so
// the test classes of this project, which build solutions, run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanmeno.Beltaro.Runtime.Tests
{
    /// <summary>
    /// A plugin function that always fails.
    /// </summary>
    public sealed class FailFunction : FunctionProvider
    {
        /// <summary>
        /// Both designer overloads return the base designer, since the function has no settings of
        /// its own.
        /// </summary>
        public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context) => new Designer(context);

        public override IFunctionDesigner CreateDesigner(IFunctionData data, IFunctionDesignerContext context) => new Designer(data, context);

        public override IFunctionCodeGenerator CreateCodeGenerator() => new CodeGenerator();

        private sealed class CodeGenerator : IFunctionCodeGenerator
        {
            /// <summary>
            /// The generated body is a single throw statement, so each run of a process using this
            /// function fails.
            /// </summary>
            public void GenerateCode(IFunctionBuilder builder) => builder.AddCode("throw new global::System.Exception(\"No\");");
        }

        private sealed class Designer : FunctionDesigner
        {
            public Designer(IFunctionDesignerContext context) : base(context) { }

            public Designer(IFunctionData data, IFunctionDesignerContext context) : base(data, context) { }
        }
    }

    public class ExecutionMetricsTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("metrics").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void AFailedRunWithItsInputAndAGoodRunAreBothStoredAndReported()
        {
            SolutionDependencyServices.Register();
            var solution = new Solution("Metrics");
            var process = new Process("Run");
            var types = Resolver.Get<ITypeReferenceFactory>();
            // The failing process takes a string Name, so its failed run is stored with an input
            // parameter.
            var failing = new Process("Fail")
            {
                Parameters = types.CreateGenerated(types.CreateTypeProperty(new TypePropertyDetail("Name", types.CreateCompiled(typeof(string)), AccessType.ReadWrite)))
            };
            failing.Functions.Add(Function.CreateNew(typeof(FailFunction), solution));
            solution.Items.Add(process);
            solution.Items.Add(failing);
            // The solution is compiled into the temporary folder with its descriptor passed under
            // SolutionDescriptor.Key, and the returned assembly path is loaded.
            var assembly = Assembly.LoadFrom(Resolver.Get<ICompiler>().CompileSolution(new CompilerParams(new CompilerClient(solution), folder,
                new Dictionary<string, object> { [SolutionDescriptor.Key] = SolutionDescriptor.Create(solution) }, Resolver.Get<ITypeReferenceFactory>(), false)));
            var metricsFolder = Path.Combine(folder, "metrics");
            var metricsManager = new MetricsManager(metricsFolder);
            // The manager must be started before the executions whose logs it is to record.
            metricsManager.Start();
            // As the solution host does: every process context reports its log to the metrics.
            var contextManager = new ContextManager();
            contextManager.ProcessContextCreated += (_, e) =>
                e.NewProcessContext.ProcessLogOccurred += (_, log) => metricsManager.ProcessLog(log.LogType, log.Id, log.FullName, () => log.HasData ? log.GetData() : null);
            var compiledSolution = Resolver.Get<ICompiledSolutionFactory>().Create(assembly,
                new Settings(new Dictionary<string, object>(), Resolver.Get<ISettingReferenceExtractor>()),
                new ExecutionContextFactory(), contextManager.GetPluginServiceContextFactory(), contextManager.GetServiceContext);

            // The failing run is given its Name input, and DidSucceed reports false.
            Assert.False(compiledSolution.ExecuteProcess(failing.Id, new Dictionary<string, object> { ["Name"] = "Ann" }, contextManager.GetProcessContextFactory()).DidSucceed(out _, out _));
            Assert.True(compiledSolution.ExecuteProcess(process.Id, new Dictionary<string, object>(), contextManager.GetProcessContextFactory()).DidSucceed(out _, out _));
            // Stopping writes what is still buffered.
            metricsManager.Dispose();

            // The report covers executions since an hour ago, which includes both runs.
            var results = ReportRepository.RunReport(metricsFolder, new ExecutionSummaryReportRunner(new ExecutionSummaryReport(DateTime.UtcNow.AddHours(-1), beltaroItemCriterion: new BeltaroItemCriterion())));

            // The results are ordered by Success so that the failure (false) comes before the
            // success (true), each with a count of 1.
            Assert.Equal(new[] { (false, 1), (true, 1) }, results.Select(r => (r.Success, r.Count)).OrderBy(r => r.Success));
            // The criterion is optional: without one the report counts the same executions.
            var withoutCriterion = ReportRepository.RunReport(metricsFolder, new ExecutionSummaryReportRunner(new ExecutionSummaryReport(DateTime.UtcNow.AddHours(-1))));
            Assert.Equal(new[] { (false, 1), (true, 1) }, withoutCriterion.Select(r => (r.Success, r.Count)).OrderBy(r => r.Success));
        }

        [Fact]
        public void ADatabaseOverTheMaximumOnItsFirstDayLosesOnlyItsExcess()
        {
            // 101 executions of today, each with a 1 MB input, against the default maximum of 100 MB.
            using (var store = MetricsStore.Create(folder))
                store.AddBulk(Enumerable.Range(0, 101).Select(i => new Execution($"e{i}", null, DateTime.Today, 1, 1, 1, 1)
                {
                    ProcessId = "p",
                    InputParameters = [new InputParameter($"e{i}", "Data", new string('x', 1000000))]
                }).ToList());

            // The store is reopened so the reduction works on what was written to disk.
            using (var store = MetricsStore.Create(folder))
            {
                store.ReduceDatabaseSize();
                // Between 90 and 100 executions remain, so the reduction drops at least the excess
                // of 1 and at most 11, not the whole day.
                Assert.InRange(store.DatabaseExecutionCount, 90, 100);
            }
        }
    }
}
