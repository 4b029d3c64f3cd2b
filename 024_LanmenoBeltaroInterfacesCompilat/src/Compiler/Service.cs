/*
 * Immutable record for a compiled service: its SolutionItem identity, its events held as Process
 * records, its service functions, and two factory delegates for a code generator and service data.
 * Like Function, the delegates are stored, not invoked. Deconstruct returns the seven values in
 * constructor order.
 */
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

public sealed record Service : SolutionItem
{
    /// <summary>
    /// The first three arguments go to SolutionItem; the other four are copied into the init
    /// properties.
    /// </summary>
    public Service(
        string Id,
        string Name,
        string FullName,
        ImmutableArray<Process> ServiceEvents,
        ImmutableArray<ServiceFunction> ServiceFunctions,
        Func<IServiceCodeGenerator> GetCodeGenerator,
        Func<IServiceData> GetServiceData
    ) : base(Id, Name, FullName)
    {
        this.ServiceEvents = ServiceEvents;
        this.ServiceFunctions = ServiceFunctions;
        this.GetCodeGenerator = GetCodeGenerator;
        this.GetServiceData = GetServiceData;
    }

    /// <summary>
    /// Events reuse the Process record, so each event carries its own functions, parameters and
    /// result.
    /// </summary>
    public ImmutableArray<Process> ServiceEvents { get; init; }
    public ImmutableArray<ServiceFunction> ServiceFunctions { get; init; }
    public Func<IServiceCodeGenerator> GetCodeGenerator { get; init; }
    public Func<IServiceData> GetServiceData { get; init; }

    /// <summary>
    /// Out order matches the constructor, so positional deconstruction mirrors construction.
    /// </summary>
    public void Deconstruct(
        out string Id,
        out string Name,
        out string FullName,
        out ImmutableArray<Process> ServiceEvents,
        out ImmutableArray<ServiceFunction> ServiceFunctions,
        out Func<IServiceCodeGenerator> GetCodeGenerator,
        out Func<IServiceData> GetServiceData
    )
    {
        Id = this.Id;
        Name = this.Name;
        FullName = this.FullName;
        ServiceEvents = this.ServiceEvents;
        ServiceFunctions = this.ServiceFunctions;
        GetCodeGenerator = this.GetCodeGenerator;
        GetServiceData = this.GetServiceData;
    }
}
