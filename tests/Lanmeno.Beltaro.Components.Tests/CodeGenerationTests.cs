/*
 * Each test sets a standard component's properties as the designer would and generates and
 * compiles its code into a static Execute method. It then invokes that method by reflection and
 * checks the execution paths, the logged messages or the side effects. Compile turns reference
 * properties into Reference<T> before generating the code. Run fills the "context__" parameter
 * with a LogContext, matches the other arguments by parameter name and reads the
 * "executionPaths__" argument back after the call.
 */
using Xunit;
using System.Reflection;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Components.Standard;
using Lanmeno.Beltaro.Components.Standard.IfElseShared;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Compiler;

namespace Lanmeno.Beltaro.Components.Tests;

/// <summary>
/// Each standard component designed as the designer does, its code generated, compiled and run.
/// </summary>
public class CodeGenerationTests
{
    /// <summary>
    /// Keeps every logged message in order, so tests can assert on the last one or count them.
    /// </summary>
    private class LogContext : IFunctionContext
    {
        public List<string> Messages { get; } = new();
        public void Log(string message) => Messages.Add(message);
    }

    /// <summary>Resolves every value to one type, as the designer and reference contexts do for an expression.</summary>
    private class TypeContext(Type type) : IDesignerContext, IReferenceContext
    {
        /// <summary>
        /// The value is ignored: every lookup gives the type passed to the constructor.
        /// </summary>
        public ITypeReference GetTypeReference(object value) => TypeReference.Create(type);
    }

    /// <summary>
    /// Compiles the function as the solution compiler does: the properties its code generator names as
    /// reference properties are passed as Reference&lt;T&gt;, and the Reference assembly is referenced.
    /// </summary>
    private static MethodInfo Compile(FunctionProvider provider, IFunctionData data)
    {
        // A generator that does not implement the interface yields no ids, so every property is
        // passed through unchanged.
        var referenceIds = (provider.CreateCodeGenerator(data) as IReferencePropertyCodeGenerator)?.ReferencePropertyIds ?? [];
        var compiled = new FunctionData { Output = data.Output, Version = data.Version };
        // A reference property is rebuilt with type Reference<underlying type>, keeping its id,
        // name, usage and value.
        compiled.Properties.AddRange(data.Properties.Values.Select(p => referenceIds.Contains(p.Id)
            ? new Property(p.Id, p.Name, typeof(Reference<>).MakeGenericType(p.TypeReference.GetUnderlyingType()), p.ValueUsage, p.Value)
            : p));
        compiled.ExecutionPaths.AddRange(data.ExecutionPaths.Values);

        var harness = new FunctionTestHarness(provider.CreateCodeGenerator(compiled), compiled, "Generated", "Function", "Execute");
        var codeNamespace = harness.Build(out var references);
        var common = typeof(Reference<>).Assembly;
        // The generated code uses Reference<T>, so the assembly that defines it is added to the
        // references.
        references = references.Append(new AssemblyReference { Reference = common.Location, Location = Path.GetDirectoryName(common.Location) });
        return new Compiler(codeNamespace, references.ToList()).Compile().GetType("Generated.Function").GetMethod("Execute");
    }

    /// <summary>Runs the method with arguments by parameter name; returns the execution path results and the context.</summary>
    private static (List<NextResult> Paths, LogContext Context) Run(MethodInfo method, Dictionary<string, object> arguments)
    {
        var context = new LogContext();
        var values = method.GetParameters().Select(p => p.Name == "context__" ? context : arguments.GetValueOrDefault(p.Name)).ToArray();
        method.Invoke(null, values);
        // Gives null paths when the method has no "executionPaths__" parameter.
        var paths = values.Zip(method.GetParameters()).FirstOrDefault(v => v.Second.Name == "executionPaths__").First as IEnumerable<NextResult>;
        return (paths?.ToList(), context);
    }

    /// <summary>
    /// Getter and setter share the captured parameter, so a write made by the method is seen by
    /// later reads but not by the caller.
    /// </summary>
    private static Reference<T> Of<T>(T value) => new(() => value, v => value = v);

    [Fact]
    public void IfElse_FollowsTheFirstTrueConditionOrElse()
    {
        var designer = new IfElse().CreateDesigner(null);
        designer.Properties["Conditions"].Value = new List<Condition> { new() { Name = "Small", Expression = "a" }, new() { Name = "Big", Expression = "b" } };
        designer.Properties["Show else"].Value = true;
        var method = Compile(new IfElse(), designer.GetFunctionData());

        // Expression_0 and Expression_1 belong to the first and second conditions. When both are
        // true only the first path, "Small", is taken; when both are false, "Else" is taken
        // because it is shown.
        Assert.Equal(["Small"], Run(method, new() { ["Expression_0"] = Of(true), ["Expression_1"] = Of(true) }).Paths.Select(p => p.Key));
        Assert.Equal(["Else"], Run(method, new() { ["Expression_0"] = Of(false), ["Expression_1"] = Of(false) }).Paths.Select(p => p.Key));
    }

    [Fact]
    public void DoWhile_TestedAfter_RunsTheLoopOnceBeforeReadingTheCondition()
    {
        var designer = new DoWhile().CreateDesigner(null);
        designer.Properties["Test"].Value = DoWhileShared.DoWhileConditionType.After;
        var method = Compile(new DoWhile(), designer.GetFunctionData());

        var reads = 0;
        // Reads 1 and 2 give true and read 3 gives false. The loop runs once before the first read
        // and once after each true read, which gives three Loop paths and three reads.
        var (paths, context) = Run(method, new() { ["Condition"] = new Reference<bool>(() => ++reads < 3, _ => { }), ["Test"] = DoWhileShared.DoWhileConditionType.After });

        Assert.Equal(3, paths.Count(p => p.Key == "Loop"));
        Assert.Equal(3, reads);
        Assert.Equal("Condition evaluated to False After iteration", context.Messages.Last());
    }

    [Fact]
    public void ForEach_YieldsEachItemOfTheListOnTheLoopPath()
    {
        // Resolving the list to List<string> makes ReferencesChanged give the Loop path the item
        // type string.
        var data = new ForEach().ReferencesChanged(new ForEach().CreateDesigner(null).GetFunctionData(), new TypeContext(typeof(List<string>)));
        Assert.Equal(typeof(string), data.ExecutionPaths["Loop"].Output.GetUnderlyingType());

        var (paths, context) = Run(Compile(new ForEach(), data), new() { ["List"] = new List<string> { "a", "b" } });

        Assert.Equal("Loop", Assert.Single(paths).Key);
        Assert.Equal(["a", "b"], ((IEnumerable<string>)paths[0].Value).ToList());
        Assert.Equal(2, context.Messages.Count(m => m.StartsWith("Next item: ")));
    }

    [Fact]
    public void AddToList_AddsTheValueToTheList()
    {
        var data = new AddToList().ReferencesChanged(new AddToList().CreateDesigner(null).GetFunctionData(), new TypeContext(typeof(List<int>)));
        var list = new List<int> { 1 };

        // The list itself is passed, not a Reference, so the value is added to the test's own list
        // object.
        Run(Compile(new AddToList(), data), new() { ["List"] = list, ["Value"] = 2 });

        Assert.Equal([1, 2], list);
    }

    [Fact]
    public void SetValue_AssignsTheSourceToTheTarget()
    {
        var designer = new SetValue().CreateDesigner(new TypeContext(typeof(int)));
        designer.Properties["Target"].Value = "target";
        var target = 1;

        // Target wraps the test's local, so the assignment reaches it, and the message shows the
        // old value 1 and the new value 5.
        var (_, context) = Run(Compile(new SetValue(), designer.GetFunctionData()), new() { ["Target"] = new Reference<int>(() => target, v => target = v), ["Source"] = 5 });

        Assert.Equal(5, target);
        Assert.Equal("Value changed from 1 to 5", Assert.Single(context.Messages));
    }

    [Fact]
    public void ThrowException_ThrowsTheMessage()
    {
        var method = Compile(new ThrowException(), new ThrowException().CreateDesigner(null).GetFunctionData());

        // Reflection wraps the thrown exception in TargetInvocationException, so the message is
        // read from the inner exception.
        var error = Assert.Throws<TargetInvocationException>(() => Run(method, new() { ["Message"] = "stop" }));
        Assert.Equal("stop", error.InnerException.Message);
    }
}
