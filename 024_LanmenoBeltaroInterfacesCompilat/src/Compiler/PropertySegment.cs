/*
 * One named step in a property path, carrying its operator text.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

public sealed record PropertySegment( string Name, string PropertyOperator );
