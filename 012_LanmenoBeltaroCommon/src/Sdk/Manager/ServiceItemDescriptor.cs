/*
 * Describes a service the same way as a function: its provider is wrapped in ProviderDetails and
 * passed, with the owning plugin, to ItemDescriptor.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Descriptor for a service.
    /// </summary>
    public class ServiceItemDescriptor : ItemDescriptor
    {
        internal ServiceItemDescriptor(IServiceProvider provider, PluginDescriptor plugin)
            : base(new ProviderDetails(provider), plugin)
        {
        }
    }
}
