/*
 * Read-only description of a process reference: id, name, parameter and result type references,
 * and a validity flag.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    public interface IProcessReference
    {
        string Id { get; }
        string Name { get; }
        ITypeReference Parameters { get; }
        ITypeReference Result { get; }
        bool IsValid { get; }
    }
}
