/*
 * Describes a package that is absent by its id, name and version, along with a list of the
 * component type names that use it.
 */
namespace Lanmeno.Beltaro.Domain
{
    public class MissingPackageInfo
    {
        public const string UnknownPackageId = "Unknown";

        public static MissingPackageInfo MakeUnknownMissingPackageInfo()
        {
            // Uses "Unknown" for both id and name, plus a zero version, when the package cannot be
            // identified.
            return new MissingPackageInfo(UnknownPackageId, UnknownPackageId, "0.0.0.0");
        }

        public MissingPackageInfo(string packageId, string packageName, string version)
        {
            PackageId = packageId;
            PackageName = packageName;
            Version = version;
            UsedComponentTypes = new System.Collections.Generic.List<string>();
        }

        public string PackageId { get; private set; }
        public string PackageName { get; private set; }
        public string Version { get; private set; }
        public System.Collections.Generic.List<string> UsedComponentTypes { get; private set; }
    }
}
