/*
 * Reports whether a function or service provider's runtime type carries ObsoleteAttribute. Both
 * public overloads pass the concrete type to one private check, and that check also counts the
 * attribute when it is inherited from a base class.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;

namespace Lanmeno.Beltaro.Common.Sdk.Extensions
{
    internal static class BaseProviderExtensions
    {
        public static bool IsObsolete(this IFunctionProvider provider)
        {
            return IsObsolete(provider.GetType());
        }

        public static bool IsObsolete(this Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider provider)
        {
            return IsObsolete(provider.GetType());
        }

        private static bool IsObsolete(Type providerType)
        {
            return providerType.GetCustomAttributes(typeof(ObsoleteAttribute), true).Any();
        }
    }
}
