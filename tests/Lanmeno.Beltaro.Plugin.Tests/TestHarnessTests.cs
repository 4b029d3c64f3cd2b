/*
 * Writes a small plugin function, a generator that emits invalid code and a service, then turns
 * each into source through a test harness, compiles it and calls the resulting static method by
 * reflection. Compile is the shared step: the harness builds a code namespace with the references
 * it needs, and the compiler turns them into an assembly or throws CompilerException.
 */
using Xunit;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Compiler;

namespace Lanmeno.Beltaro.Plugin.Tests;

/// <summary>
/// A plugin function and service written against Plugin.Common, compiled and run through the
/// test harnesses of Plugin.Compiler as a plugin developer would.
/// </summary>
public class TestHarnessTests
{
    /// <summary>
    /// Only the dynamic First name becomes a method parameter; Shout is design-only, Output is a
    /// generated type with one string property, and the Each path hands out one char per step.
    /// </summary>
    private class GreetingDesigner : FunctionDesigner
    {
        public GreetingDesigner() : base(null)
        {
            Properties.Add(new Property("First name", typeof(string), ValueUseOption.Dynamic, "ada"));
            Properties.Add(new Property("Shout", typeof(bool), ValueUseOption.DesignOnly, true));
            Output = TypeReference.CreateGeneratedType(new TypeProperty("Greeting", typeof(string)));
            ExecutionPaths.Add("Each", "Each", TypeReference.Create(typeof(char)), IterationHint.HighlyIterative);
        }
    }

    private class GreetingCodeGenerator : FunctionCodeGenerator
    {
        public GreetingCodeGenerator(IFunctionData data) : base(data) { }

        /// <summary>
        /// Appends statements in order to the generated method body: it logs through the context,
        /// fills the execution path out parameter with one NextResult per character, then builds
        /// and returns an instance of the output type named by GetTypeName.
        /// </summary>
        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            var name = functionBuilder.GetParamName("First name");
            functionBuilder.AddCode($"{functionBuilder.ContextParamName}.Log(\"greeting \" + {name});");
            functionBuilder.AddCode($"{functionBuilder.ExecutionPathOutParamName} = {name}.Select(c => new NextResult(\"Each\", c)).ToList();");
            functionBuilder.AddCode($"var result = new {functionBuilder.GetTypeName(FunctionData.Output)}();");
            functionBuilder.AddCode($"result.Greeting = \"Hello \" + {name}.ToUpper();");
            functionBuilder.AddCode("return result;");
        }
    }

    private class LogContext : IFunctionContext
    {
        public List<string> Messages { get; } = new();
        public void Log(string message) => Messages.Add(message);
    }

    private static Assembly Compile(TestHarness harness)
    {
        var codeNamespace = harness.Build(out var references);
        return new Compiler.Compiler(codeNamespace, references).Compile();
    }

    [Fact]
    public void FunctionHarness_CompilesAndRunsAPluginFunction()
    {
        var data = new GreetingDesigner().GetFunctionData();
        var harness = new FunctionTestHarness(new GreetingCodeGenerator(data), data, "Harness", "Greeter", "Run");

        var method = Compile(harness).GetType("Harness.Greeter").GetMethod("Run");
        // The design-only property is left out; the context comes last.
        Assert.Equal(new[] { "First_32name", "executionPaths__", "context__" }, method.GetParameters().Select(p => p.Name));

        var context = new LogContext();
        // Reflection writes out parameters back into this array, so after the call arguments[1]
        // holds the execution paths; "ada" has three characters, which gives three Each results.
        var arguments = new object[] { "ada", null, context };
        var result = method.Invoke(null, arguments);

        // The output type exists only in the compiled assembly, so Greeting is read by reflection:
        // "Hello " plus "ADA".
        Assert.Equal("Hello ADA", result.GetType().GetProperty("Greeting").GetValue(result));
        Assert.Equal(new[] { "Each", "Each", "Each" }, ((IEnumerable<NextResult>)arguments[1]).Select(r => r.Key));
        Assert.Equal(new[] { "greeting ada" }, context.Messages);
    }

    [Fact]
    public void FunctionHarness_ReportsCodeThatDoesNotCompile()
    {
        var data = new GreetingDesigner().GetFunctionData();
        var harness = new FunctionTestHarness(new BrokenCodeGenerator(data), data, "Harness", "Broken", "Run");

        // The error message names the undefined identifier, and Code carries the generated source.
        var error = Assert.Throws<CompilerException>(() => Compile(harness));
        Assert.Contains("undefinedVariable", error.Message);
        Assert.Contains("class Broken", error.Code);
    }

    private class BrokenCodeGenerator : FunctionCodeGenerator
    {
        public BrokenCodeGenerator(IFunctionData data) : base(data) { }
        public override void GenerateCode(IFunctionBuilder functionBuilder) => functionBuilder.AddCode("return undefinedVariable;");
    }

    public class CountingService : IService
    {
        public CountingService(int start) => Count = start;
        public int Count { get; private set; }
        public bool Started { get; private set; }
        public void Start(IServiceContext context) { Started = true; Count++; }
        public void Stop() => Started = false;
    }

    private class CountingServiceCodeGenerator : ServiceCodeGenerator
    {
        public override void GenerateCode(IServiceBuilder serviceBuilder)
        {
            // Adds the test assembly so that the generated code can name CountingService.
            serviceBuilder.AddAssemblyReference(typeof(CountingService));
            // A nested type's FullName uses '+', which C# source cannot contain, so it becomes
            // '.'; Start is the parameter made from the static-only property.
            serviceBuilder.AddCode($"return new {typeof(CountingService).FullName.Replace('+', '.')}(Start);");
        }
    }

    [Fact]
    public void ServiceHarness_CompilesAndRunsAPluginService()
    {
        var data = new ServiceData();
        data.Properties.Add(new Property("Start", typeof(int), ValueUseOption.StaticOnly, 41));
        var harness = new ServiceTestHarness(new CountingServiceCodeGenerator(), data, "Harness", "Services", "Create");

        // The static-only Start property arrives as the method argument 41, and Start(null) raises
        // Count to 42.
        var service = (CountingService)Compile(harness).GetType("Harness.Services").GetMethod("Create").Invoke(null, new object[] { 41 });
        service.Start(null);

        Assert.True(service.Started);
        Assert.Equal(42, service.Count);
    }
}
