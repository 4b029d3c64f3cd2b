/*
 * Read-only description of a service function: the service id, the function id and name, its
 * parameter and result type references, and a validity flag.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    public interface IServiceFunctionReference
    {
        string ServiceId { get; }
        string ServiceFunctionId { get; }
        string ServiceFunctionName { get; }
        ITypeReference Parameters { get; }
        ITypeReference Result { get; }
        bool IsValid { get; }
    }
}
