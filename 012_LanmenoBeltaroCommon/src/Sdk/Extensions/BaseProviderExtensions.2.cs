using System;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Common.SDK.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="BaseProvider"/>.
    /// </summary>
    internal static class BaseProviderExtensions
    {
        /// <summary>
        /// Whether the specified provider is marked as obsolete.
        /// </summary>
        public static bool IsObsolete(this BaseProvider baseProvider)
        {
            if (baseProvider is null)
                throw new ArgumentNullException("baseProvider");
            // Inherited attributes count too, so a subclass of an obsolete provider is obsolete as
            // well.
            return baseProvider.GetType().GetCustomAttributes(typeof(ObsoleteAttribute), true).Any();
        }
    }
}
