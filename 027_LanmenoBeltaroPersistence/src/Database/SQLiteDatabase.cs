using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace Lanmeno.Beltaro.Persistence.Database
{     
    /// <summary>
    /// Functionality relating to an SQLite database.
    /// Note: We chose not to use ADO.NET data types (e.g. DataTable) to isolate the code in this 
    /// class for easy replacement.
    /// </summary>
    public class SQLiteDatabase : IDatabase
    {
        readonly string filePath;
        readonly string connectionString;

        SQLiteConnection connection;
        SQLiteTransaction transaction;

        public SQLiteDatabase(string filePath)
            : this(filePath, false)
        {
        }

        public SQLiteDatabase(string filePath, bool readOnly)
        {
            this.filePath = filePath;
            connectionString = "Data Source=" + filePath + ";Version=3;" + (readOnly ? "Read Only=True;" : string.Empty);
        }

        static SQLiteDatabase()
        {
            // Registered once, before any instance is used, because Dapper's type handlers are
            // static and apply to every query.
            SqlMapper.AddTypeHandler(UtcDateTimeTypeHandler.Default);     // Reads DateTime values as UTC
        }

        /// <summary>
        /// Indicates whether the MLX database is blank (a file hasn't yet been created).
        /// Note: For now we assume that the file exists and is SQLite, but we can add various levels of 
        /// validity checking here.
        /// </summary>
        public bool IsDatabaseBlank { get { return !File.Exists(filePath); } }

        /// <summary>
        /// Indicates whether there is a transaction in progress.
        /// </summary>
        public bool IsTransactionOpen { get { return transaction != null; } }

        public void Dispose()
        {
            CloseConnection();
        }

        public void StartTransaction()
        {
            // A call while a transaction is open does nothing; transactions do not nest.
            if (transaction == null)
                transaction = GetConnection().BeginTransaction();
        }

        public void CommitTransaction()
        {
            if (transaction == null)
                throw new Exception("No transaction started.");
            try
            {
                transaction.Commit();
                transaction.Dispose();
            }
            finally
            {
                // Cleared even if Commit throws, so a later StartTransaction begins a fresh
                // transaction instead of keeping a failed one.
                transaction = null;
            }
        }

        public void RollbackTransaction()
        {
            if (transaction == null)
                throw new Exception("No transaction started.");
            try
            {
                transaction.Rollback();
                transaction.Dispose();
            }
            finally
            {
                transaction = null;
            }
        }

        public void CloseConnection()
        {
            // Uncommitted work is rolled back before the connection closes, so disposing without
            // committing discards it.
            if (IsTransactionOpen)
                RollbackTransaction();

            if (connection != null)
            {
                try
                {
                    connection.Close();
                    connection.Dispose();
                }
                finally
                {
                    connection = null;
                }
            }
        }

        public void Execute(string sql, object item = null)
        {
            GetConnection().Execute(sql, item);
        }

        public IEnumerable<T> Query<T>(string sql, object param = null)
        {
            return GetConnection().Query<T>(sql, param);
        }

        SQLiteConnection GetConnection()
        {
            OpenConnection();
            return connection;
        }

        void OpenConnection()
        {
            // Opened lazily on the first statement, which also creates the file if missing, so
            // IsDatabaseBlank turns false from then on.
            if (connection == null)
            {
                // Create database file if it doesn't already exist
                if (!File.Exists(filePath))
                    SQLiteConnection.CreateFile(filePath);

                // The field is set only after Open succeeds, so a failed open leaves it null and
                // the next call retries.
                var newConnection = new SQLiteConnection(connectionString);
                newConnection.Open();
                connection = newConnection;
            }
        }
    }
}
