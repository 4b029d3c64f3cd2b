/*
 * Removes the FunctionVersion and ServiceVersion columns by rebuilding the Function and Service
 * tables. Each table is renamed aside, created again with the remaining columns, filled with the
 * copied rows, and the renamed copy is dropped.
 */
namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v007
{
    using Database;
    using Installation;

    public class Updater : IVersionUpdater
    {
        public void Update(IBeltaroFile beltaroFile, IApplicationContext context)
        {
            // The cast throws InvalidCastException unless the file is a SqlBeltaroFile.
            var db = ((SqlBeltaroFile)beltaroFile).Database;

            DropFunctionVersionColumn(db);
            DropServiceVersionColumn(db);
        }

        static void DropFunctionVersionColumn(IDatabase database)
        {
            database.Execute(@"ALTER TABLE Function RENAME TO Temp_Function");
            // Any column of the old table not listed here is lost in the copy. Because the table
            // is declared from scratch, defaults or indexes not written in this statement are gone
            // too.
            database.Execute(@"CREATE TABLE Function (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), Sequence INT, FunctionData TEXT, FunctionType VARCHAR(255))");
            database.Execute(@"INSERT INTO Function (Id, Name, ParentId, Sequence, FunctionData, FunctionType) SELECT Id, Name, ParentId, Sequence, FunctionData, FunctionType FROM Temp_Function");
            database.Execute(@"DROP TABLE Temp_Function");
        }

        static void DropServiceVersionColumn(IDatabase database)
        {
            // The same four steps run for Service. Their order matters: the INSERT reads from
            // Temp_Service, so it must exist until the copy finishes.
            database.Execute(@"ALTER TABLE Service RENAME TO Temp_Service");
            database.Execute(@"CREATE TABLE Service (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), ServiceData TEXT, ServiceType VARCHAR(255))");
            database.Execute(@"INSERT INTO Service (Id, Name, ParentId, ServiceData, ServiceType) SELECT Id, Name, ParentId, ServiceData, ServiceType FROM Temp_Service");
            database.Execute(@"DROP TABLE Temp_Service");
        }
    }
}
