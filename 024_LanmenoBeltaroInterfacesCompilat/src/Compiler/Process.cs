/*
 * Immutable record for a compiled process: its SolutionItem identity, the functions it contains,
 * the parameter and result type references, each paired with its own id string, and a
 * single-instance flag with a timeout in milliseconds. The constructor only stores what it is
 * given and checks no values. Deconstruct hands back all ten values in constructor order.
 */
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

public sealed record Process : SolutionItem
{
    /// <summary>
    /// The first three arguments go to SolutionItem; the remaining seven are copied straight into
    /// the init properties below.
    /// </summary>
    public Process(
        string Id,
        string Name,
        string FullName,
        ImmutableArray<Function> Functions,
        string ParametersId,
        ITypeReference Parameters,
        string ResultId,
        ITypeReference Result,
        bool SingleInstance,
        int SingleInstanceTimeoutMilliseconds
    ) : base(Id, Name, FullName)
    {
        this.Functions = Functions;
        this.ParametersId = ParametersId;
        this.Parameters = Parameters;
        this.ResultId = ResultId;
        this.Result = Result;
        this.SingleInstance = SingleInstance;
        this.SingleInstanceTimeoutMilliseconds = SingleInstanceTimeoutMilliseconds;
    }

    /// <summary>
    /// Record equality on ImmutableArray compares the underlying array reference, so two processes
    /// holding equal but separately built function lists are not equal.
    /// </summary>
    public ImmutableArray<Function> Functions { get; init; }
    /// <summary>
    /// Kept beside Parameters so the id and the type reference travel together; ResultId and Result
    /// follow the same pairing.
    /// </summary>
    public string ParametersId { get; init; }
    public ITypeReference Parameters { get; init; }
    public string ResultId { get; init; }
    public ITypeReference Result { get; init; }
    public bool SingleInstance { get; init; }
    public int SingleInstanceTimeoutMilliseconds { get; init; }

    /// <summary>
    /// The out order matches the constructor, so a ten-element positional pattern maps one-to-one
    /// onto the constructor arguments.
    /// </summary>
    public void Deconstruct(
        out string Id,
        out string Name,
        out string FullName,
        out ImmutableArray<Function> Functions,
        out string ParametersId,
        out ITypeReference Parameters,
        out string ResultId,
        out ITypeReference Result,
        out bool SingleInstance,
        out int SingleInstanceTimeoutMilliseconds
    )
    {
        Id = this.Id;
        Name = this.Name;
        FullName = this.FullName;
        Functions = this.Functions;
        ParametersId = this.ParametersId;
        Parameters = this.Parameters;
        ResultId = this.ResultId;
        Result = this.Result;
        SingleInstance = this.SingleInstance;
        SingleInstanceTimeoutMilliseconds = this.SingleInstanceTimeoutMilliseconds;
    }
}
