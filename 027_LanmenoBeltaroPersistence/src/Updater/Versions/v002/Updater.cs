namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v002
{
    using Database;
    using Installation;

    public class Updater : IVersionUpdater
    {
        public void Update(IBeltaroFile beltaroFile, IApplicationContext context)
        {
            var db = ((SqlBeltaroFile)beltaroFile).Database;
            db.Execute("alter table Service add column ServiceVersion VARCHAR(20) DEFAULT '1.0.0.0'");
        }
    }
}
