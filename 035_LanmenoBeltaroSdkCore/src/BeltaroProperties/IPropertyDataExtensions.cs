using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroProperties
{
    /// <summary>
    /// Provides extension methods for use with <see cref="IPropertyData">
    /// property data</see>.
    /// </summary>
    public static class IPropertyDataExtensions
    {
        /// <summary>
        /// Extracts the value from the specified <see cref="IPropertyData"/>.
        /// </summary>
        /// <returns>
        /// The value of the property data, or the default value of
        /// <typeparamref name="T"/> if it is not of that type.
        /// </returns>
        /// <param name="propertyData">
        /// The <see cref="IPropertyData"/> object containing the property value to
        /// retrieve.
        /// </param>
        public static T GetValue<T>(this IPropertyData propertyData)
        {
            // A null value, or one of another type, yields default(T); for value types a stored
            // null and a stored zero cannot be told apart.
            return propertyData.Value is T t ? t : default;
        }
    }
}
