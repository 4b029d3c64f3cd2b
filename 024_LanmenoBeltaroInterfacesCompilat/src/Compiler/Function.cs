/*
 * Immutable record describing one compiled function: the Id, Name and FullName it passes to
 * SolutionItem, its execution paths, a component type, an output type reference, and two factory
 * delegates. The delegates are stored, not called, so the code generator and function data are
 * only produced when a consumer invokes them. Deconstruct returns all eight values in the
 * constructor's order, so positional deconstruction mirrors construction.
 */
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

public sealed record Function : SolutionItem
{
    /// <summary>
    /// Parameters are PascalCase so they line up with the property names and the out parameters of
    /// Deconstruct; the first three go to the base record.
    /// </summary>
    public Function(
        string Id,
        string Name,
        string FullName,
        ImmutableArray<ExecutionPath> ExecutionPaths,
        Type ComponentType,
        ITypeReference Output,
        Func<IFunctionCodeGenerator> GetCodeGenerator,
        Func<IFunctionData> GetFunctionData
    ) : base(Id, Name, FullName)
    {
        this.ExecutionPaths = ExecutionPaths;
        this.ComponentType = ComponentType;
        this.Output = Output;
        this.GetCodeGenerator = GetCodeGenerator;
        this.GetFunctionData = GetFunctionData;
    }

    public ImmutableArray<ExecutionPath> ExecutionPaths { get; init; }
    public Type ComponentType { get; init; }
    public ITypeReference Output { get; init; }
    /// <summary>
    /// Each read of this property returns the delegate itself; the generator is obtained by calling
    /// it, e.g. fn.GetCodeGenerator().
    /// </summary>
    public Func<IFunctionCodeGenerator> GetCodeGenerator { get; init; }
    public Func<IFunctionData> GetFunctionData { get; init; }

    /// <summary>
    /// The order must match the constructor, so var (id, name, fullName, paths, type, output, gen,
    /// data) = fn lines up with construction.
    /// </summary>
    public void Deconstruct(
        out string Id,
        out string Name,
        out string FullName,
        out ImmutableArray<ExecutionPath> ExecutionPaths,
        out Type ComponentType,
        out ITypeReference Output,
        out Func<IFunctionCodeGenerator> GetCodeGenerator,
        out Func<IFunctionData> GetFunctionData
    )
    {
        Id = this.Id;
        Name = this.Name;
        FullName = this.FullName;
        ExecutionPaths = this.ExecutionPaths;
        ComponentType = this.ComponentType;
        Output = this.Output;
        GetCodeGenerator = this.GetCodeGenerator;
        GetFunctionData = this.GetFunctionData;
    }
}
