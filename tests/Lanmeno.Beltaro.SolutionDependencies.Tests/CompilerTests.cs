/*
 * Builds a solution "Greetings" in memory and compiles it into a temporary bin folder. It loads
 * the result and runs its process "Greet", which has a text "Name" parameter and a text result.
 * Dependency services are registered before the model is built, because the type references come
 * from the resolver. AddFunction fills a function's designer from expression texts and stores the
 * data back on the function. Compile passes a solution descriptor as a resource, and CompileAndRun
 * loads the assembly and runs the process the way the solution host does. The tests cover
 * expressions, settings, branches, loops, nested processes, failures and the expression tester.
 */
using System.Reflection;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Domain.Expressions;
using CompilerParams = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.CompilerParams;
using ICompiler = Lanmeno.Beltaro.Interfaces.Compilation.Compiler.ICompiler;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.Runtime.Sdk;
using Xunit;
using Process = Lanmeno.Beltaro.Domain.Process;
using Settings = Lanmeno.Beltaro.Runtime.Sdk.Settings;

// The Domain's id generator is not safe across threads (the designer builds solutions on one), so
// the test classes of this project, which all build solutions, run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanmeno.Beltaro.SolutionDependencies.Tests;

public class CompilerTests : IDisposable
{
    /// <summary>
    /// Holds each test's compiled output, and Dispose deletes it with its contents.
    /// </summary>
    private readonly string binFolder = Directory.CreateTempSubdirectory("bin").FullName;
    private readonly Solution solution;
    private readonly Process process;

    public CompilerTests()
    {
        // Registration has to come before the first Resolver.Get below.
        SolutionDependencyServices.Register();
        var types = Resolver.Get<ITypeReferenceFactory>();
        var stringType = types.CreateCompiled(typeof(string));
        solution = new Solution("Greetings");
        process = new Process("Greet")
        {
            Parameters = types.CreateGenerated(types.CreateTypeProperty(new TypePropertyDetail("Name", stringType, AccessType.ReadWrite))),
            Result = stringType
        };
        solution.Items.Add(process);
    }

    public void Dispose() => Directory.Delete(binFolder, true);

    /// <summary>
    /// Adds a function to the process (which has a "Name" parameter and a text result), its
    /// properties set to expressions as the designer's expression editor writes them.
    /// </summary>
    private Function AddFunction<TProvider>(string name, params (string Id, string Expression)[] values) =>
        AddFunction(process, Function.CreateNew(typeof(TProvider), solution), name, values);

    private Function AddFunction(FunctionContainer container, Function function, string name, params (string Id, string Expression)[] values)
    {
        // The function is named and added to its container before its designer is created over the
        // solution.
        function.Name = name;
        container.Functions.Add(function);
        var context = new FunctionDesignerContext(solution, function);
        var designer = function.CreateDesigner(context);
        foreach (var (id, expression) in values)
            designer.Properties[id].Value = context.ExpressionFactory.CreateExpression(expression);
        // SetData hands the designer's data, with the values just set, back to the function.
        function.SetData(designer.GetFunctionData());
        return function;
    }

    /// <summary>
    /// Reply is added after any earlier functions, and its "Value" expression gives the process's
    /// result.
    /// </summary>
    private Function CreateProcessReturning(string expression) => AddFunction<ReturnFunctionProvider>("Reply", ("Value", expression));

    /// <summary>
    /// The path that Compile returns is loaded in CompileAndRun. The descriptor stored under
    /// SolutionDescriptor.Key is what GetResource reads back after compiling.
    /// </summary>
    private string Compile() =>
        Resolver.Get<ICompiler>().CompileSolution(new CompilerParams(new CompilerClient(solution), binFolder,
            new Dictionary<string, object> { [SolutionDescriptor.Key] = SolutionDescriptor.Create(solution) },
            Resolver.Get<ITypeReferenceFactory>(), false));

    /// <summary>
    /// Loads the compiled solution and runs the process with the given "Name" parameter, as the solution host does.
    /// </summary>
    private (ICompiledSolution CompiledSolution, ProcessOutcome Outcome) CompileAndRun(string name, Dictionary<string, object> settings = null) =>
        CompileAndRun(new Dictionary<string, object> { ["Name"] = name }, settings);

    private (ICompiledSolution CompiledSolution, ProcessOutcome Outcome) CompileAndRun(Dictionary<string, object> parameters, Dictionary<string, object> settings = null)
    {
        // Each call compiles again and loads a new assembly from the bin folder.
        var assembly = Assembly.LoadFrom(Compile());
        var contextManager = new ContextManager();
        var compiledSolution = Resolver.Get<ICompiledSolutionFactory>().Create(assembly,
            new Settings(settings ?? new Dictionary<string, object>(), Resolver.Get<ISettingReferenceExtractor>()),
            new ExecutionContextFactory(), contextManager.GetPluginServiceContextFactory(), contextManager.GetServiceContext);
        // One context manager supplies the service contexts and the process context factory.
        return (compiledSolution, compiledSolution.ExecuteProcess(process.Id, parameters, contextManager.GetProcessContextFactory()));
    }

    private static object ResultOf(ProcessOutcome outcome)
    {
        // Returns the result only when the run succeeded; otherwise the assertion message is the
        // failure's error text.
        Assert.True(outcome.DidSucceed(out var result, out var failure), failure?.Error.ToString());
        return result;
    }

    [Fact]
    public void AProcessRunsAndReturnsTheValueOfAnExpressionOfItsInput()
    {
        CreateProcessReturning("=\"Hello \" + $.Parameters.Name");

        var (compiledSolution, outcome) = CompileAndRun("Ann");

        Assert.True(outcome.DidSucceed(out var result, out var failure), failure?.Error.ToString());
        Assert.Equal("Hello Ann", result);
        // ParameterInfo maps each parameter name to its CLR type.
        Assert.Equal(typeof(string), compiledSolution.GetProcessInfo(process.Id).ParameterInfo["Name"]);
        Assert.Equal(process.Id, compiledSolution.GetResource<SolutionDescriptor>(SolutionDescriptor.Key).Processes.Single().Id);
    }

    [Fact]
    public void ASettingGivenToTheCompiledSolutionReplacesTheSolutionsValueAlsoWhereAnotherSettingRefersToIt()
    {
        var stringType = Resolver.Get<ITypeReferenceFactory>().CreateCompiled(typeof(string));
        solution.Settings.Add(new Setting("Word", stringType, "Hello", false));
        solution.Settings.Add(new Setting("Greeting", stringType, "{Word}!", false));
        // A setting that refers to itself keeps the reference as text instead of resolving it without end.
        solution.Settings.Add(new Setting("Folder", stringType, "{Folder}/in", false));
        CreateProcessReturning("=$.Settings.Greeting + \" \" + $.Parameters.Name + $.Settings.Folder");

        // Example: "Word" is replaced by "Hi", so "{Word}!" gives "Hi!", and "{Folder}/in" stays
        // as text. That yields "Hi!" + " " + "Ann" + "{Folder}/in".
        var (_, outcome) = CompileAndRun("Ann", new Dictionary<string, object> { ["Word"] = "Hi" });

        Assert.True(outcome.DidSucceed(out var result, out var failure), failure?.Error.ToString());
        Assert.Equal("Hi! Ann{Folder}/in", result);
    }

    [Fact]
    public void ASystemFunctionThatTheValuesTypeLacksRunsAsItsRewrittenCall()
    {
        // 2.6 becomes 3, so the conversion rounds rather than truncates, giving "Ann3".
        CreateProcessReturning("=$.Parameters.Name + (2.6).ToInt64()");

        var (_, outcome) = CompileAndRun("Ann");

        Assert.True(outcome.DidSucceed(out var result, out var failure), failure?.Error.ToString());
        Assert.Equal("Ann3", result);
    }

    [Fact]
    public void AFunctionWritesToTheTargetThatItsWritingPropertysExpressionNames()
    {
        // The Target expression names the parameter to write, so "Bob" replaces "Ann", and Reply
        // then returns "Bob".
        AddFunction<SetFunctionProvider>("Rename", ("Target", "=$.Parameters.Name"), ("Source", "=\"Bob\""));
        CreateProcessReturning("=$.Parameters.Name");

        var (_, outcome) = CompileAndRun("Ann");

        Assert.True(outcome.DidSucceed(out var result, out var failure), failure?.Error.ToString());
        Assert.Equal("Bob", result);
    }

    [Fact]
    public void AFailingFunctionFailsTheProcessNamingTheFunction()
    {
        // "Ann" has three characters, so Substring(10) throws ArgumentOutOfRangeException. The
        // failure names the function as solution.process.function.
        CreateProcessReturning("=$.Parameters.Name.Substring(10)");

        var (_, outcome) = CompileAndRun("Ann");

        Assert.False(outcome.DidSucceed(out _, out var failure));
        Assert.Equal("Greetings.Greet.Reply", failure.FunctionName);
        Assert.IsType<ArgumentOutOfRangeException>(failure.Error);
    }

    [Fact]
    public async Task TheExpressionTesterEvaluatesAnExpressionWithTheValuesGivenForItsReferences()
    {
        var function = CreateProcessReturning("=$.Parameters.Name");
        // Inside the interpolated string, "}}" gives one "}", so "ann" turns into "ANN}".
        using var evaluator = new ExpressionEvaluator("=$\"{$.Parameters.Name.ToUpper()}}}\"", function.GetDataInScope());

        // Reference values are keyed by the reference's text as written in the expression.
        using var result = await evaluator.EvaluateAsync(new Dictionary<string, object> { ["$.Parameters.Name"] = "ann" });

        Assert.Equal("ANN}", result.Result);
    }

    [Fact]
    public void AnExpressionWithASyntaxErrorIsReportedAsACompileErrorOfItsFunction()
    {
        // The trailing "+" is a syntax error. The thrown message names
        // solution.process.function.property, and no dll is written.
        CreateProcessReturning("=\"Hello \" + $.Parameters.Name +");

        var error = Assert.Throws<Exception>(Compile);

        Assert.Contains("Greetings.Greet.Reply.Value", error.Message);
        Assert.Empty(Directory.GetFiles(binFolder, "*.dll"));
    }

    [Fact]
    public void ABranchingFunctionRunsTheFunctionsOfThePathItsInputSelects()
    {
        // The condition gives "yes" for "Ann" and "no" for anyone else. The assertions show that
        // path 0 is taken on "yes" and path 1 otherwise.
        var branch = AddFunction<BranchFunctionProvider>("Known", ("Condition", "=$.Parameters.Name == \"Ann\" ? \"yes\" : \"no\""));
        AddFunction(branch.ExecutionPaths[0], Function.CreateNew(typeof(ReturnFunctionProvider), solution), "Greet", ("Value", "=\"Hello \" + $.Parameters.Name"));
        AddFunction(branch.ExecutionPaths[1], Function.CreateNew(typeof(ReturnFunctionProvider), solution), "Ask", ("Value", "=\"Who are you?\""));

        // This first run only yields the compiled solution, which then runs twice, each time with
        // a new context manager.
        var compiledSolution = CompileAndRun("Ann").CompiledSolution;

        Assert.Equal("Hello Ann", ResultOf(compiledSolution.ExecuteProcess(process.Id, new Dictionary<string, object> { ["Name"] = "Ann" }, new ContextManager().GetProcessContextFactory())));
        Assert.Equal("Who are you?", ResultOf(compiledSolution.ExecuteProcess(process.Id, new Dictionary<string, object> { ["Name"] = "Bob" }, new ContextManager().GetProcessContextFactory())));
    }

    [Fact]
    public void ALoopingFunctionRunsItsPathOnceForEachItemWithTheItem()
    {
        // "a,b" splits into "a" and "b". Append makes "a,b+a" and then "a,b+a+b", where Loop.Each
        // is the current item.
        var loop = AddFunction<LoopFunctionProvider>("Loop", ("Items", "=$.Parameters.Name"));
        AddFunction(loop.ExecutionPaths[0], Function.CreateNew(typeof(SetFunctionProvider), solution), "Append",
            ("Target", "=$.Parameters.Name"), ("Source", "=$.Parameters.Name + \"+\" + Loop.Each"));
        CreateProcessReturning("=$.Parameters.Name");

        Assert.Equal("a,b+a+b", ResultOf(CompileAndRun("a,b").Outcome));
    }

    [Fact]
    public void AProcessDroppedIntoAnotherRunsWithItsInputsAndHandsBackItsResult()
    {
        var types = Resolver.Get<ITypeReferenceFactory>();
        var stringType = types.CreateCompiled(typeof(string));
        var twice = new Process("Twice")
        {
            Parameters = types.CreateGenerated(types.CreateTypeProperty(new TypePropertyDetail("Word", stringType, AccessType.ReadWrite))),
            Result = stringType
        };
        solution.Items.Add(twice);
        AddFunction(twice, Function.CreateNew(typeof(ReturnFunctionProvider), solution), "Reply", ("Value", "=$.Parameters.Word + $.Parameters.Word"));
        // The function is made for a reference to Twice, so its "Word" property follows Twice's
        // parameter. Call yields "AnnAnn", and Reply appends "!".
        AddFunction(process, Function.CreateNew(typeof(RunProcessFunctionProvider), solution, [ProcessReference.Create(twice)]), "Call", ("Word", "=$.Parameters.Name"));
        CreateProcessReturning("=Call + \"!\"");

        Assert.Equal("AnnAnn!", ResultOf(CompileAndRun("Ann").Outcome));
    }

    [Fact]
    public void StartValuesKeyedByParameterIdAsTheDesignerKeysThemReachTheProcess()
    {
        CreateProcessReturning("=$.Parameters.Name");

        // The start value is keyed by the parameter's id rather than by its name "Name".
        var (_, outcome) = CompileAndRun(new Dictionary<string, object> { [process.Parameters.GetProperties().Single().Id] = "Ann" });

        Assert.Equal("Ann", ResultOf(outcome));
    }
}
