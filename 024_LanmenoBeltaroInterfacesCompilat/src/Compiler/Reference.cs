/*
 * A referenced item's id and name, its property path, and a validity flag.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

public sealed record Reference(
    string Id,
    string Name,
    IEnumerable<PropertySegment> PropertyPath,
    bool IsValid
);
