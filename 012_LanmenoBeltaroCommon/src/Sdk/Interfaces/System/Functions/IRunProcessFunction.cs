/*
 * Maps function data to an IProcessReference through GetProcessReference.
 */
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions
{
    public interface IRunProcessFunction
    {
        IProcessReference GetProcessReference(IFunctionData data);
    }
}
