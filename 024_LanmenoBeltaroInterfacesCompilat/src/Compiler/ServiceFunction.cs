using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// A function a service offers. PluginId is the id the service's plugin knows the function by.
/// </summary>
public sealed record ServiceFunction(
    string Id,
    string Name,
    string FullName,
    string PluginId,
    ITypeReference Parameters,
    ITypeReference Result
) : SolutionItem(Id, Name, FullName);
