/*
 * Two ItemDescriptor subclasses that differ only in the provider type their constructors accept,
 * each passing provider and plugin to the base.
 */
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    public class FunctionItemDescriptor : ItemDescriptor
    {
        /// <summary>
        /// Internal, so only code in this assembly can create these descriptors.
        /// </summary>
        internal FunctionItemDescriptor(FunctionProvider provider, PluginDescriptor plugin) : base(provider, plugin) { }
    }

    public class ServiceItemDescriptor : ItemDescriptor
    {
        internal ServiceItemDescriptor(ServiceProvider provider, PluginDescriptor plugin) : base(provider, plugin) { }
    }
}
