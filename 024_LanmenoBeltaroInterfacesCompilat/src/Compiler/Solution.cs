using System.Collections.Immutable;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// The whole solution as the compiler sees it, built by <see cref="ICompilerClient.GetSolution"/>. The arrays compare
/// by reference under record equality.
/// </summary>
public sealed record Solution(
    string Id,
    string Name,
    string FullName,
    ImmutableArray<Setting> Settings,
    ImmutableArray<Process> Processes,
    ImmutableArray<Service> Services,
    ImmutableArray<CustomType> CustomTypes
) : SolutionItem(Id, Name, FullName);
