using System.Globalization;
using System.Text.Json;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime
{
    /// <summary>
    /// Converts a value to the type a generated variable or setting holds. The generated code
    /// calls it for static values and settings that are not already of that type.
    /// </summary>
    public static class ValueConverter
    {
        public static T To<T>(object value) => (T)Convert(value, typeof(T));

        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            // Text stands for a simple value (e.g. "12" for a number) or, for any other type,
            // for the value's JSON.
            var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
            if (typeof(IConvertible).IsAssignableFrom(underlyingType) && value is IConvertible)
                return System.Convert.ChangeType(value, underlyingType, CultureInfo.InvariantCulture);
            var json = value as string ?? JsonSerializer.Serialize(value, value.GetType());
            return JsonSerializer.Deserialize(json, type);
        }
    }
}
