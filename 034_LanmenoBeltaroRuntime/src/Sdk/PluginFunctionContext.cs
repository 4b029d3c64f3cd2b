/*
 * Plugin context for one function, logging under the function ID as its component ID.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    internal sealed class PluginFunctionContext : PluginContext, IFunctionContext
    {
        public PluginFunctionContext(string functionId)
            : base(functionId)
        {

        }
    }
}
