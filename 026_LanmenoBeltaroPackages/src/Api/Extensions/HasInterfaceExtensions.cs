/*
 * Tests whether a Cecil type lists an interface with exactly this full name among its own declared
 * interfaces.
 */
namespace Lanmeno.Beltaro.Packages.Api.Extensions;

internal static class HasInterfaceExtensions
{
    internal static bool HasInterface(this Mono.Cecil.TypeDefinition typeDefinition, string interfaceName) => typeDefinition.Interfaces.Any(i => i.InterfaceType.FullName == interfaceName);
}
