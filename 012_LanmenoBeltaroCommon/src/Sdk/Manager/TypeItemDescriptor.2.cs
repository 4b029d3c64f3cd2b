/*
 * Extends the function descriptor for a type provider with the type reference that the provider
 * creates when the descriptor is built.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    public class TypeItemDescriptor : FunctionItemDescriptor
    {
        internal TypeItemDescriptor(TypeProvider provider, PluginDescriptor plugin) : base(provider, plugin)
        {
            TypeReference = provider.CreateTypeReference();
        }

        public ITypeReference TypeReference { get; }
    }
}
