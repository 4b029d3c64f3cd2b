using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// An execution path of a function with the functions it runs. PluginId is the id the function's plugin knows the
/// path by.
/// </summary>
public sealed record ExecutionPath(
    string Id,
    string Name,
    string FullName,
    string PluginId,
    ImmutableArray<Function> Functions,
    ITypeReference Result,
    bool ConstitutesControlFlow
) : SolutionItem(Id, Name, FullName);
