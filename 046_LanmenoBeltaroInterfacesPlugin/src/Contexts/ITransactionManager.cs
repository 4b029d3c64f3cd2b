namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// Groups designer edits into transactions that can be undone.
    /// </summary>
    public interface ITransactionManager
    {
    }
}
