namespace Lanmeno.Beltaro.Interfaces.Persistence
{
    /// <summary>
    /// An object that, once read, is completed from further data of type TContext that is only available after the
    /// whole solution has been read.
    /// </summary>
    public interface IExtendedCustomPersistenceReader<TContext>
    {
        void PopulateFromExtendedData(TContext data, ISerializer serializer);
    }
}
