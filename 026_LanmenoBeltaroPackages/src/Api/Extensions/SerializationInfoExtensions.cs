/*
 * Reads an optional SerializationInfo entry by scanning for an exact name match. A value already
 * of type T is returned as it is, and any other value is converted through GetValue. An absent
 * name gives false and default(T) instead of an exception.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Packages.API.Extensions
{
    internal static class SerializationInfoExtensions
    {
        public static bool TryGetValue<T>(this SerializationInfo serializationInfo, string name, out T value)
        {
            SerializationInfoEnumerator enumerator = serializationInfo.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                if (entry.Name == name)
                {
                    value = (T)(entry.Value is T ? entry.Value : serializationInfo.GetValue(name, typeof(T)));
                    return true;
                }
            }

            value = default(T);
            return false;
        }
    }
}
