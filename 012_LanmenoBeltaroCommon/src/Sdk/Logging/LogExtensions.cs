/*
 * Turns any value into a short, readable string for log output. Dictionaries, sequences and
 * XmlType-marked objects are handled recursively, so their nested elements follow the same rules.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// Provides extension methods for logging.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Returns a display value for the specified object.
        /// </summary>
        public static string DisplayValue(this object value)
        {
            if (value == null)
            {
                return "<NULL>";
            }

            // The try also covers the lazy GetDisplayValues enumerations, because string.Join runs
            // them here. A nested element that fails shows its own "Cannot display" text in its
            // place.
            try
            {
                if (value is string)
                {
                    return $"\"{value}\"";
                }
                else if (value is IDictionary)
                {
                    return "{" + string.Join(", ", GetDisplayValues(value as IDictionary)) + "}";
                }
                else if (value is IEnumerable<byte>)
                {
                    return $"{(value as IEnumerable<byte>).Count()} bytes";
                }
                else if (value is IEnumerable && !(value is string))
                {
                    return "[" + string.Join(", ", GetDisplayValues(value as IEnumerable)) + "]";
                }
                else if (value.GetType().GetCustomAttribute<XmlTypeAttribute>() is XmlTypeAttribute xmlTypeAttribute)
                {
                    return ((xmlTypeAttribute.TypeName != value.GetType().Name) ? xmlTypeAttribute.TypeName : string.Empty) +
                        value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToDictionary(p => p.Name, p => p.GetValue(value)).DisplayValue();
                }
                else
                {
                    return value.ToString();
                }
            }
            catch (System.Exception ex)
            {
                return $"Cannot display: {value}.{System.Environment.NewLine}{ex}";
            }
        }

        private static IEnumerable<string> GetDisplayValues(IDictionary dictionary)
        {
            var enumerator = dictionary.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Keys and values recurse, so string keys come out quoted, as in {"a":1}.
                yield return enumerator.Entry.Key.DisplayValue() + ":" + enumerator.Entry.Value.DisplayValue();
            }
        }

        private static IEnumerable<string> GetDisplayValues(IEnumerable list)
        {
            var enumerator = list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                yield return enumerator.Current.DisplayValue();
            }
        }
    }
}
