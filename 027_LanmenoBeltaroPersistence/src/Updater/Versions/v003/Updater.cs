/*
 * Schema step that creates two tables: Package, keyed by Id, and ComponentTypePackage, keyed by
 * ComponentType. Each component type can therefore map to only one package id.
 */
namespace Lanmeno.Beltaro.Persistence.Updater.Versions.v003
{
    using Database;
    using Installation;

    public class Updater : IVersionUpdater
    {
        public void Update(IBeltaroFile beltaroFile, IApplicationContext context)
        {
            var db = ((SqlBeltaroFile)beltaroFile).Database;

            db.Execute("create table Package (Id VARCHAR(255) primary key not null, Name VARCHAR(255) not null, Version VARCHAR(20) not null)");
            db.Execute("create table ComponentTypePackage (ComponentType VARCHAR(255) primary key not null, PackageId VARCHAR(255) not null)");
        }
    }
}
