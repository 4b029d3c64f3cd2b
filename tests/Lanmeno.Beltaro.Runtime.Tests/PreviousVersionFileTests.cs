/*
 * Builds a solution file in the version 6 layout by hand and checks that opening and upgrading it
 * keeps its content. CreateVersion6File writes a SQLite database with the old schema, a project, a
 * function and a secret setting, zips it as the single entry sql and deletes the loose database.
 * The test then upgrades the file through Factory and reopens it. Each test instance works in its
 * own temporary folder, which Dispose deletes.
 */
using System.Data.SQLite;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Lanmeno.Beltaro.Persistence;
using Xunit;

namespace Lanmeno.Beltaro.Runtime.Tests
{
    public class PreviousVersionFileTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("lsoz").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A version 6 solution file: a zip archive whose "sql" entry is the SQLite database, with
        /// the version columns that update 7 drops and a secret setting encrypted as the designer
        /// of that version stored it.
        /// </summary>
        private string CreateVersion6File()
        {
            var databasePath = Path.Combine(folder, "sql");
            using (var connection = new SQLiteConnection($"Data Source={databasePath};Version=3;"))
            {
                connection.Open();
                // A user_version of 6 is the number that the test expects GetVersion to report
                // before the upgrade.
                foreach (var sql in new[]
                {
                    "CREATE TABLE Setting (Id VARCHAR(255) PRIMARY KEY, Name VARCHAR(255), TypeReference TEXT, Value TEXT, Secret BIT)",
                    "CREATE TABLE SecretSettingValue (SettingId VARCHAR(255), CheckSum INT, Value TEXT)",
                    "CREATE TABLE Project (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255))",
                    "CREATE TABLE Service (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), ServiceData TEXT, ServiceType VARCHAR(255), ServiceVersion VARCHAR(20) DEFAULT '1.0.0.0')",
                    "CREATE TABLE Function (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), Sequence INT, FunctionData TEXT, FunctionType VARCHAR(255), FunctionVersion VARCHAR(20) DEFAULT '1.0.0.0')",
                    "CREATE TABLE Package (Id VARCHAR(255) PRIMARY KEY NOT NULL, Version VARCHAR(20) NOT NULL)",
                    "PRAGMA user_version = 6"
                })
                    new SQLiteCommand(sql, connection).ExecuteNonQuery();

                // DPAPI ties the ciphertext to the current Windows user, and the setting id s1 is
                // used as entropy, so decrypting it needs both the same user and the same entropy.
                var secret = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("s3cret"), Encoding.UTF8.GetBytes("s1"), DataProtectionScope.CurrentUser));
                Insert(connection, "INSERT INTO Project (Id, Name) VALUES (@Id, @Name)", ("@Id", "p1"), ("@Name", "Main"));
                Insert(connection, "INSERT INTO Function (Id, Name, ParentId, Sequence, FunctionType) VALUES (@Id, @Name, @ParentId, 1, @FunctionType)",
                    ("@Id", "f1"), ("@Name", "Calculate"), ("@ParentId", "p1"), ("@FunctionType", "Some.Function, Some"));
                // Stored as the previous version's designer stored a secret: the value encrypted
                // for the current user with the setting id as entropy, and the sum of its characters.
                Insert(connection, "INSERT INTO Setting (Id, Name, Value, Secret) VALUES (@Id, @Name, '', 1)", ("@Id", "s1"), ("@Name", "Password"));
                // The checksum is the sum of the character codes of s3cret: 115 + 51 + 99 + 114 +
                // 101 + 116 = 596.
                Insert(connection, "INSERT INTO SecretSettingValue (SettingId, CheckSum, Value) VALUES (@SettingId, @CheckSum, @Value)",
                    ("@SettingId", "s1"), ("@CheckSum", "s3cret".Sum(c => c)), ("@Value", secret));
            }
            // Pooled connections can keep the database file open after the using block; clearing
            // the pools lets the file be zipped and deleted.
            SQLiteConnection.ClearAllPools();

            var filePath = Path.Combine(folder, "Old.lsoz");
            using (var archive = ZipFile.Open(filePath, ZipArchiveMode.Create))
                archive.CreateEntryFromFile(databasePath, "sql");
            File.Delete(databasePath);
            return filePath;
        }

        /// <summary>
        /// Runs one parameterized statement and binds each name and value pair.
        /// </summary>
        private static void Insert(SQLiteConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = new SQLiteCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            command.ExecuteNonQuery();
        }

        [Fact]
        public async Task OpeningAVersion6FileUpgradesItAndKeepsItsContent()
        {
            var filePath = CreateVersion6File();

            using (var file = Factory.Open(filePath))
            {
                Assert.Equal(6, file.GetVersion());
                // The upgrade runs inside the first using, so the file is disposed before it is
                // opened again for the checks.
                await Factory.UpgradeAsync(file, null, null);
            }

            using (var file = Factory.Open(filePath))
            {
                Assert.Equal(7, file.GetVersion());
                Assert.Equal("Calculate", Assert.Single(file.GetFunctions("p1")).Name);
                // The secret comes back as plain text, so the upgrade read the old encrypted
                // entry.
                Assert.Equal("s3cret", Assert.Single(file.Settings).Value);
            }
        }
    }
}
