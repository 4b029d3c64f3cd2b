namespace Lanmeno.Wpf.PropertyGrid.Transactioning
{
    /// <summary>
    /// Groups the changes the property grid makes to its selected object, so that each edit can
    /// be undone as one step or rolled back when it fails.
    /// </summary>
    public interface ITransactionManager
    {
        /// <summary>
        /// Starts a transaction under the given display name.
        /// </summary>
        void StartTransaction(string displayName);

        /// <summary>
        /// Ends the current transaction, keeping its changes.
        /// </summary>
        void StopTransaction();

        /// <summary>
        /// Ends the current transaction and undoes its changes.
        /// </summary>
        void RollbackTransaction();
    }
}
