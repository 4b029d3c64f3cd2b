using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace Lanmeno.Beltaro.Runtime.Metrics.Database
{
    /// <summary>
    /// Provides access to the Beltaro metrics SQLite database
    /// </summary>
    public sealed class MetricsDatabase : IDisposable
    {
        private readonly string filePath;
        private readonly string connectionString;
        private SQLiteConnection connection = null;
        /// <summary>
        /// At most one transaction exists at a time; StartTransaction ignores a second call instead
        /// of nesting.
        /// </summary>
        private SQLiteTransaction transaction = null;

        // Register type handlers with Dapper for types that shouldn't have their default Dapper handling
        static MetricsDatabase()
        {
            // Dapper keeps type handlers process-wide, so this registration, made once before the
            // class is first used, also affects other Dapper calls in the process.
            SqlMapper.AddTypeHandler(UtcDateTimeTypeHandler.Default);
        }

        /// <summary>
        /// Construct a MetricsDatabase object, passing in the path to the database's SQLite file
        /// </summary>
        /// <param name="filePath">The path to the database's SQLite file</param>
        public MetricsDatabase(string filePath) : this(filePath, false) { }

        /// <summary>
        /// Nothing is opened or created here; the file and connection appear only on the first
        /// statement or transaction. Even with readOnly set, OpenConnection still creates a missing
        /// file before opening it read-only.
        /// </summary>
        public MetricsDatabase(string filePath, bool readOnly)
        {
            this.filePath = filePath;
            connectionString = "Data Source=" + filePath + ";Version=3;" + (readOnly ? "Read Only=True;" : string.Empty);
        }

        #region Properties
        /// <summary>
        /// Indicates whether the database is blank and new (i.e. does not exist and needs to be created)
        /// </summary>
        public bool IsDatabaseBlank => !File.Exists(filePath);

        /// <summary>
        /// Gets whether the database has a transaction open
        /// </summary>
        private bool IsTransactionOpen => transaction != null;
        #endregion

        #region Methods
        /// <summary>
        /// This rolls back any uncommitted transaction. Calling it again does nothing, because both
        /// references are already null.
        /// </summary>
        public void Dispose()
        {
            // Ensure the connection, if open, is closed
            CloseConnection();
        }

        /// <summary>
        /// Start a database transaction
        /// </summary>
        public void StartTransaction()
        {
            // If no transaction has been opened
            if (transaction == null)
            {
                // Get a connection to the database
                // Start a transaction
                transaction = GetConnection().BeginTransaction();
            }
        }

        /// <summary>
        /// Commit any open database transaction
        /// </summary>
        public void CommitTransaction()
        {
            // If there is no transation to commit
            if (transaction == null)
                throw new Exception("No transaction started.");

            // Try to
            try
            {
                // Commit the transaction
                transaction.Commit();
                // If Commit throws, Dispose is skipped, but the finally block still clears the
                // reference so a new transaction can be started.
                transaction.Dispose();
            }
            finally
            {
                // Always remove the reference to the transaction, whatever happens when committing
                transaction = null;
            }
        }

        /// <summary>
        /// Rollback any open database transaction
        /// </summary>
        public void RollbackTransaction()
        {
            // If there is no transation to rollback
            if (transaction == null)
                throw new Exception("No transaction started.");

            // Try to
            try
            {
                // Rollback the transaction
                transaction.Rollback();
                // If Rollback throws, Dispose is skipped, and the finally block still clears the
                // reference.
                transaction.Dispose();
            }
            finally
            {
                // Always remove the reference to the transaction, whatever happens when rolling back
                transaction = null;
            }
        }

        /// <summary>
        /// Close any open connection to the database
        /// </summary>
        public void CloseConnection()
        {
            // If a transaction is open
            if (IsTransactionOpen)
                RollbackTransaction(); // Rollback the transaction, since the user didn't commit it!

            // If there is a connection to the database
            if (connection != null)
            {
                // Try to
                try
                {
                    // Close the connection
                    connection.Close();
                    // If Close throws, Dispose is skipped, and the finally block still clears the
                    // reference so the next call opens a fresh connection.
                    connection.Dispose();
                }
                finally
                {
                    // Always remove the reference to the connection, whatever happens when closing
                    connection = null;
                }
            }
        }

        /// <summary>
        /// Executes a query, passing in an object to build any parameters required
        /// </summary>
        /// <param name="sql">The SQL to execute</param>
        /// <param name="item">An anonymous object that will be used to build query parameters</param>
        public void Execute(string sql, object item = null) =>
            GetConnection().Execute(sql, item);

        /// <summary>
        /// Executes a query that returns a result
        /// </summary>
        /// <typeparam name="T">The Class of object that each result returned from the query should be mapped to</typeparam>
        /// <param name="sql">The SQL to execute</param>
        /// <param name="param">An anonymous object that will be used to build query parameters</param>
        public IEnumerable<T> Query<T>(string sql, object param = null) =>
            GetConnection().Query<T>(sql, param);

        /// <summary>
        /// Gets a connection to the database, creating and opening the file and/or connection if necessary
        /// </summary>
        /// <returns>A connection to the database</returns>
        private SQLiteConnection GetConnection()
        {
            // The connection is opened lazily and then reused by every later call, so it stays
            // open until CloseConnection or Dispose.
            OpenConnection();
            return connection;
        }

        /// <summary>
        /// Opens a connection to the database, creating the file and connection if necessary
        /// </summary>
        private void OpenConnection()
        {
            // If the connection has not yet been opened
            if (connection == null)
            {
                // If the file does not exist
                if (!File.Exists(filePath))
                {
                    // Create the file
                    SQLiteConnection.CreateFile(filePath);
                }

                // Create a connection to the database
                var conn = new SQLiteConnection(connectionString);

                // Open the connection to the database
                conn.Open();

                // Save the connection to the database
                connection = conn;
            }
        }
        #endregion
    }
}
