using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroProperties
{
    /// <summary>
    /// Provides extension methods for use with <see cref="IDesignerProperty">
    /// properties</see>.
    /// </summary>
    public static class IDesignerPropertyExtensions
    {
        /// <summary>
        /// Returns the value of a <see cref="IDesignerProperty"/>.
        /// </summary>
        /// <returns>
        /// The designer property value, or the default value of
        /// <typeparamref name="T"/> if it is not of that type.
        /// </returns>
        /// <param name="property">
        /// The <see cref="IDesignerProperty"/> object to retrieve the value of.
        /// </param>
        public static T GetValue<T>(this IDesignerProperty property)
        {
            // A null value, or one of another type, yields default(T); for value types a stored
            // null and a stored zero cannot be told apart.
            return property.Value is T t ? t : default;
        }
    }
}
