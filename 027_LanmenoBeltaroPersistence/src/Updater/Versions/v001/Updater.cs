namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v001
{
    using Database;
    using Installation;

    ///<summary>
    /// Migration script that updates a beltaro file to version 1.
    ///</summary>
    public class Updater : IVersionUpdater
    {
        /// <summary>
        /// Runs the migration logic to a beltaro file to update it to the next version.
        /// </summary>
        public void Update(IBeltaroFile beltaroFile, IApplicationContext context)
        {
            var db = ((SqlBeltaroFile)beltaroFile).Database;
            db.Execute("alter table Function add column FunctionVersion VARCHAR(20) DEFAULT '1.0.0.0'");
        }
    }
}
