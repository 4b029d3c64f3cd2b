using System;

namespace Lanmeno.Beltaro.Interfaces.Persistence
{
    /// <summary>
    /// Handed to objects that persist themselves, so they write type names and values the way the solution files do.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// Gets the name under which a type is persisted; null for a null type.
        /// </summary>
        string FromType(Type type);

        /// <summary>
        /// Gets the type a persisted name stands for, or null when none is found.
        /// </summary>
        Type ToType(string typeName);

        string FromObject(object item);

        T ToObject<T>(string data);
    }
}
