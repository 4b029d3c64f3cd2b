using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    public static class SerializationInfoExtensions
    {
        /// <summary>
        /// Gets the value associated with the specified name and returns
        /// whether a matching value exists.
        /// </summary>
        /// <typeparam name="T">
        /// The expected type of the value.
        /// </typeparam>
        /// <param name="serializationInfo">
        /// The SerializationInfo object to examine.
        /// </param>
        /// <param name="name">
        /// The name of the value entry to retrieve.
        /// </param>
        /// <param name="value">
        /// The value that is retrieved. If no value with the specified name
        /// exists, then default(<typeparamref name="T"/>) is returned.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if a value with the specified name exists,
        /// otherwise <see langword="false"/>.
        /// </returns>
        public static bool TryGetValue<T>(this SerializationInfo serializationInfo, string name, out T value)
        {
            // Scans the entries because SerializationInfo.GetValue throws when a name is missing.
            var enumerator = serializationInfo.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var entry = enumerator.Current;

                if (entry.Name == name)
                {
                    // A value already of type T is used as is. Otherwise GetValue converts it,
                    // which can throw if no conversion exists.
                    value = (T)(entry.Value is T ? entry.Value : serializationInfo.GetValue(name, typeof(T)));
                    return true;
                }
            }

            value = default;
            return false;
        }
    }
}
