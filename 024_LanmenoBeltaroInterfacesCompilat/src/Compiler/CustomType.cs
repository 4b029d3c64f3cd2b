using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// A custom type of the solution and the type reference that stands for it.
/// </summary>
public sealed record CustomType(
    string Id,
    string Name,
    string FullName,
    ITypeReference TypeReference
) : SolutionItem(Id, Name, FullName);
