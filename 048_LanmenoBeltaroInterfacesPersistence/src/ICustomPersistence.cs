namespace Lanmeno.Beltaro.Interfaces.Persistence
{
    /// <summary>
    /// An object that persists itself as data of type T, tagged with its object identifier so the reader knows which
    /// type to populate from it.
    /// </summary>
    public interface ICustomPersistence<T>
    {
        string ObjectIdentifier { get; }

        T GetData(ISerializer serializer);

        void PopulateFromData(T data, ISerializer serializer);
    }
}
