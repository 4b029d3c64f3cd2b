using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// A solution setting: its stored value, and a delegate that resolves the value when it is asked for.
/// </summary>
public sealed record Setting(
    string Id,
    string Name,
    string FullName,
    ITypeReference TypeReference,
    object Value,
    Func<object> GetResolvedValue
) : SolutionItem(Id, Name, FullName);
