/*
 * Describes a function: wraps its provider in ProviderDetails and passes that, with the owning
 * plugin, to the ItemDescriptor constructor.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Descriptor for a function.
    /// </summary>
    public class FunctionItemDescriptor : ItemDescriptor
    {
        internal FunctionItemDescriptor(IFunctionProvider provider, PluginDescriptor plugin)
            : base(new ProviderDetails(provider), plugin)
        {
        }
    }
}
