/*
 * Adds a Secret flag to Setting, defaulting to 0 so existing settings stay non-secret. It also
 * adds a SecretSettingValue table whose rows point at Setting.Id and hold a checksum and a value.
 */
namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v004
{
    using Database;
    using Installation;

    public class Updater : IVersionUpdater
    {
        public void Update(IBeltaroFile beltaroFile, IApplicationContext context)
        {
            var db = ((SqlBeltaroFile)beltaroFile).Database;

            // add secret value and secret value entities.
            db.Execute("alter table Setting ADD Secret BIT not null default 0");
            db.Execute("create table SecretSettingValue (SettingId VARCHAR(255), CheckSum INT, Value TEXT, FOREIGN KEY (SettingId) REFERENCES Setting(Id))");
        }
    }
}
