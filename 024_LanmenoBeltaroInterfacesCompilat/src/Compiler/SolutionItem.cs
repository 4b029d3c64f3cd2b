namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// Base of every item of a <see cref="Solution"/> handed to the compiler: its id, its own name and its full
/// (qualified) name.
/// </summary>
public abstract record SolutionItem(string Id, string Name, string FullName);
