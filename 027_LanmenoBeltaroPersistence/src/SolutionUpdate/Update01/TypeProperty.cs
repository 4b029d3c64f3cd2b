namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update01;

/// <summary>
/// A property of a type that the version 1 update reads or writes: its name and its type.
/// </summary>
internal sealed record TypeProperty(string Name, TypeReference Type);
