/*
 * Delegate shape that maps a type name to a resolved name and reports success.
 */
namespace Lanmeno.Beltaro.Persistence
{
    public delegate bool TryResolveTypeHandler(string typeName, out string resolvedTypeName);
}
