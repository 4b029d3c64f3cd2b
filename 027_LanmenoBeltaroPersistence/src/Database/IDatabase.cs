using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Persistence.Database
{
    /// <summary>
    /// This is the base interface for all database systems the Beltaro uses.
    /// This provides a lighweight wrapper around the lower level database API.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the database is blank.
        /// </summary>
        bool IsDatabaseBlank { get; }

        /// <summary>
        /// Gets a value indicating whether a transaction is open.
        /// </summary>
        bool IsTransactionOpen { get; }

        /// <summary>
        /// Starts a new transaction.
        /// Subsequent calls to Execute and Query will use this transaction until CommitTransaction() is called.
        /// </summary>
        void StartTransaction();

        /// <summary>
        /// Commits the transaction.
        /// If a transaction has not been previously started, an exception will be thrown.
        /// </summary>
        void CommitTransaction();

        /// <summary>
        /// Rollback the transaction.
        /// If a transaction has not been previously started, an exception will be thrown.
        /// </summary>
        void RollbackTransaction();

        /// <summary>
        /// Closes the connection, closes all connections and releases resources.
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Execute the specified sql.
        /// If sql contains parameters, these must be provided in the item parameter.
        /// </summary>
        void Execute(string sql, object item = null);

        /// <summary>
        /// Query the database, using the specified sql.
        /// If sql contains parameters, these must be provided in the param parameter.
        /// The result of the sql command is mapped onto the generic parameter.
        /// </summary>
        IEnumerable<T> Query<T>(string sql, object param = null);
    }
}
