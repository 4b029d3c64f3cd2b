/*
 * Creates a Metadata table of name/value pairs and seeds it with the running application and
 * plugin versions from the application context.
 */
namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v005
{
    using Database;
    using Installation;

    public class Updater : IVersionUpdater
    {
        public void Update(IBeltaroFile beltaroFile, IApplicationContext context)
        {
            var db = ((SqlBeltaroFile)beltaroFile).Database;

            AddMetadata(db, context);
        }

        static void AddMetadata(IDatabase database, IApplicationContext context)
        {
            database.Execute("CREATE TABLE Metadata (Name VARCHAR(255) PRIMARY KEY NOT NULL, Value VARCHAR(255) NOT NULL)");

            var beltaroVersion = new { Name = "BeltaroVersion", Value = context.Info.ApplicationVersion.ToString() };
            var beltaroPluginVersion = new { Name = "BeltaroPluginVersion", Value = context.Info.PluginVersion.ToString() };
            // Both rows go through one Execute call that takes an array of parameter objects, one
            // per Name key.
            database.Execute("INSERT INTO [Metadata] (Name, Value) VALUES (@Name, @Value)", new[] { beltaroVersion, beltaroPluginVersion });
        }
    }
}
