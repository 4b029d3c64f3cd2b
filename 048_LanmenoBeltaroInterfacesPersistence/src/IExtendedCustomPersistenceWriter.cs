namespace Lanmeno.Beltaro.Interfaces.Persistence
{
    /// <summary>
    /// An object that also writes extended data of type T, stored apart from the object itself.
    /// </summary>
    public interface IExtendedCustomPersistenceWriter<T>
    {
        T GetExtendedData(ISerializer serializer);
    }
}
