using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace Lanmeno.Beltaro.Persistence.Database
{
    /// <summary>
    /// The <see cref="IDatabase"/> implementation using SQLite version 3
    /// http://www.sqlite.org/.
    /// </summary>
    public class ZippedSQLiteDatabase : IDatabase
    {
        /// <summary>
        /// The process identifier.
        /// </summary>
        private static readonly int processID;

        /// <summary>
        /// The zip entry name.
        /// </summary>
        private const string databaseZipEntryName = "sql";

        /// <summary>
        /// The path to the beltaro file.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// The path to the temporary location the file will be extracted to.
        /// </summary>
        private readonly string extractedFilePath;

        /// <summary>
        /// The SQLite database.
        /// </summary>
        private readonly SQLiteDatabase database;

        /// <summary>
        /// Gets a value indicating whether database is blank.
        /// </summary>
        public bool IsDatabaseBlank
        {
            get
            {
                // A missing file or one that is not a zip archive counts as blank, with no
                // exception raised.
                if (!File.Exists(filePath) || !IsZipFile(filePath))
                {
                    return true;
                }

                using (var beltaroFile = File.OpenRead(filePath))
                using (var zipArchive = new ZipArchive(beltaroFile, ZipArchiveMode.Read))
                {
                    // A zip archive without the "sql" entry is also blank.
                    return zipArchive.GetEntry(databaseZipEntryName) == null;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether transaction is open.
        /// </summary>
        public bool IsTransactionOpen { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZippedSQLiteDatabase"/> class.
        /// </summary>
        /// <param name="filePath">The file path to the Beltaro database file.</param>
        public ZippedSQLiteDatabase(string filePath)
        {
            this.filePath = filePath;
            // The process id in the temp name keeps two processes opening the same file name from
            // sharing one extracted copy. Two files with the same name in one process would still
            // collide.
            extractedFilePath = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1}", processID, Path.GetFileName(filePath)));
            database = new SQLiteDatabase(extractedFilePath);
        }

        static ZippedSQLiteDatabase() => processID = Process.GetCurrentProcess().Id;

        /// <summary>
        /// Closes the connection, closes all connections and releases resources.
        /// </summary>
        public void Dispose()
        {
            // The connection must be closed first, or deleting the extracted file may fail because
            // it is still in use.
            database.Dispose();

            try
            {
                if (File.Exists(extractedFilePath))
                {
                    File.Delete(extractedFilePath);
                }
            }
            catch
            {
                // do nothing - this should be tidied up at the end of the usage
                // so if we can't delete it here we will deal with it later.
            }
        }

        /// <summary>
        /// Starts a new transaction.
        /// Subsequent calls to Execute and Query will use this transaction until CommitTransaction() is called.
        /// </summary>
        public void StartTransaction()
        {
            if (IsTransactionOpen)
            {
                throw new Exception("A transaction has already been started.");
            }

            // Extraction happens before the transaction flag is set, because EnsureFileIsExtracted
            // skips work while a transaction is open.
            EnsureFileIsExtracted();
            database.StartTransaction();
            IsTransactionOpen = true;
        }

        /// <summary>
        /// Commits the transaction.
        /// If a transaction has not been previously started, an exception will be thrown.
        /// </summary>
        public void CommitTransaction()
        {
            if (!IsTransactionOpen)
            {
                throw new Exception("A transaction has not been started.");
            }

            // The flag is cleared before Save, because Save does nothing while a transaction is
            // open.
            database.CommitTransaction();
            IsTransactionOpen = false;
            Save();
        }

        /// <summary>
        /// Rollback the transaction.
        /// If a transaction has not been previously started, an exception will be thrown.
        /// </summary>
        public void RollbackTransaction()
        {
            if (!IsTransactionOpen)
            {
                throw new Exception("A transaction has not been started.");
            }

            // Nothing is saved, so the archive keeps its state from before the transaction.
            database.RollbackTransaction();
            IsTransactionOpen = false;
        }

        /// <summary>
        /// Closes the connection, closes all connections and releases resources.
        /// </summary>
        public void CloseConnection()
        {
            database.CloseConnection();
            // Throws if the file is locked, unlike Dispose.
            File.Delete(extractedFilePath);
            IsTransactionOpen = false;
        }

        /// <summary>
        /// Execute the specified sql.
        /// If sql contains parameters, these must be provided in the item parameter.
        /// </summary>
        public void Execute(string sql, object item = null)
        {
            EnsureFileIsExtracted();
            database.Execute(sql, item);
            // Each statement outside a transaction rewrites the whole archive, so batches should
            // be wrapped in a transaction.
            Save();
        }

        /// <summary>
        /// Query the database, using the specified sql.
        /// If sql contains parameters, these must be provided in the param parameter.
        /// The result of the sql command is mapped onto the generic parameter.
        /// </summary>
        public IEnumerable<T> Query<T>(string sql, object param = null)
        {
            EnsureFileIsExtracted();
            return database.Query<T>(sql, param);
        }

        void EnsureFileIsExtracted()
        {
            // An existing extracted copy is newer than or equal to the archive, so it is never
            // overwritten. A blank database is left for SQLite to create.
            if (IsTransactionOpen || File.Exists(extractedFilePath) || IsDatabaseBlank)
            {
                return;
            }

            using (var beltaroFile = File.OpenRead(this.filePath))
            using (var zipArchive = new ZipArchive(beltaroFile, ZipArchiveMode.Read))
            using (var extractedFile = File.Open(extractedFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
            {
                // The entry cannot be null here because blank archives returned above.
                zipArchive.GetEntry(databaseZipEntryName).Open().CopyTo(extractedFile);
            }
        }

        void Save()
        {
            if (IsTransactionOpen)
            {
                return;
            }

            // FileMode.Create truncates the archive before writing; if copying fails after this,
            // the archive is left incomplete.
            using (var beltaroFile = File.Open(this.filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite))
            using (var zipArchive = new ZipArchive(beltaroFile, ZipArchiveMode.Create))
            using (var extractedFile = File.Open(extractedFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
            using (var databaseFile = zipArchive.CreateEntry(databaseZipEntryName).Open())
            {
                // The entry is closed inside the using block so its data is written before the
                // archive is disposed.
                extractedFile.CopyTo(databaseFile);
                databaseFile.Flush();
                databaseFile.Close();
            }
        }

        static bool IsZipFile(string filePath)
        {
            try
            {
                // The archive is opened only to test it; invalid zip data reports the file as not a
                // zip, while an I/O error is raised to the caller.
                using (var beltaroFile = File.OpenRead(filePath))
                using (new ZipArchive(beltaroFile))
                {
                    return true;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }
    }
}
