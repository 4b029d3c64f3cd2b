namespace Lanmeno.Beltaro.Common.SDK.Interfaces
{
    /// <summary>
    /// Represents an object that is serializable to XML. Used in saving/loading of fixtures.
    /// </summary>
    public interface IXmlable
    {
        /// <summary>
        /// Serializes to the <see cref="IXmlInfo"/> dictionary.
        /// </summary>
        void Save(IXmlInfo info);

        /// <summary>
        /// Deserializes from the <see cref="IXmlInfo"/> dictionary.
        /// </summary>
        void Load(IXmlInfo info);
    }
}
