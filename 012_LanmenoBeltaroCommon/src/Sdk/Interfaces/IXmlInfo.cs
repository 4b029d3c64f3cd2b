namespace Lanmeno.Beltaro.Common.SDK.Interfaces
{
    /// <summary>
    /// Represents an XML information dictionary. Used in saving/loading of fixtures.
    /// </summary>
    public interface IXmlInfo
    {
        /// <summary>
        /// Adds an object to the dictionary having a specified name.
        /// </summary>
        void AddValue(string name, object value);

        /// <summary>
        /// Gets the value associated with the specified name.
        /// </summary>
        object GetValue(string name);

        /// <summary>
        /// Gets the <see cref="bool"/> value associated with the specified name.
        /// </summary>
        bool GetBoolean(string name);

        /// <summary>
        /// Gets the <see cref="byte"/> value associated with the specified name.
        /// </summary>
        byte GetByte(string name);

        /// <summary>
        /// Gets the <see cref="char"/> value associated with the specified name.
        /// </summary>
        char GetChar(string name);

        /// <summary>
        /// Gets the <see cref="global::System.DateTime"/> value associated with the specified name.
        /// </summary>
        global::System.DateTime GetDateTime(string name);

        /// <summary>
        /// Gets the <see cref="decimal"/> value associated with the specified name.
        /// </summary>
        decimal GetDecimal(string name);

        /// <summary>
        /// Gets the <see cref="double"/> value associated with the specified name.
        /// </summary>
        double GetDouble(string name);

        /// <summary>
        /// Gets the <see cref="global::System.Guid"/> value associated with the specified name.
        /// </summary>
        global::System.Guid GetGuid(string name);

        /// <summary>
        /// Gets the <see cref="short"/> value associated with the specified name.
        /// </summary>
        short GetInt16(string name);

        /// <summary>
        /// Gets the <see cref="int"/> value associated with the specified name.
        /// </summary>
        int GetInt32(string name);

        /// <summary>
        /// Gets the <see cref="long"/> value associated with the specified name.
        /// </summary>
        long GetInt64(string name);

        /// <summary>
        /// Gets the <see cref="sbyte"/> value associated with the specified name.
        /// </summary>
        sbyte GetSByte(string name);

        /// <summary>
        /// Gets the <see cref="float"/> value associated with the specified name.
        /// </summary>
        float GetSingle(string name);

        /// <summary>
        /// Gets the <see cref="string"/> value associated with the specified name.
        /// </summary>
        string GetString(string name);

        /// <summary>
        /// Gets the <see cref="global::System.TimeSpan"/> value associated with the specified name.
        /// </summary>
        global::System.TimeSpan GetTimeSpan(string name);

        /// <summary>
        /// Gets the <see cref="ushort"/> value associated with the specified name.
        /// </summary>
        ushort GetUInt16(string name);

        /// <summary>
        /// Gets the <see cref="uint"/> value associated with the specified name.
        /// </summary>
        uint GetToUInt32(string name);

        /// <summary>
        /// Gets the <see cref="ulong"/> value associated with the specified name.
        /// </summary>
        ulong GetToUInt64(string name);

        /// <summary>
        /// Gets a value indicating if the value associated with the specified name is not null.
        /// </summary>
        bool ValueExists(string name);
    }
}
