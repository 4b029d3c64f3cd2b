namespace Lanmeno.Beltaro.Persistence
{
    using Domain;
    using System.Collections.Generic;
    using System.Linq;
    using static global::Lanmeno.Beltaro.Persistence.Store;

    /// <summary>
    /// Tracks package / component mappings as they are read from the file.
    /// </summary>
    internal class PackageComponentsLoadTracker
    {
        /// <summary>
        /// A set of component types that we already know about.
        /// </summary>
        private HashSet<string> knownComponentTypes = new HashSet<string>();
        /// <summary>
        /// The collection of packages that are missing.
        /// </summary>
        private List<MissingPackageInfo> missingPackages = new List<MissingPackageInfo>();
        /// <summary>
        /// An IBeltaroFile instance from which the package / component type mappings will be retrieved.
        /// </summary>
        private IBeltaroFile beltaroFile;

        /// <summary>
        /// Creates a new instance of the PackageComponentsLoadTracker class.
        /// </summary>
        /// <param name="beltaroFile">An IBeltaroFile instance from which the package / component type mappings will be retrieved.</param>
        public PackageComponentsLoadTracker(IBeltaroFile beltaroFile) : base()
        {
            this.beltaroFile = beltaroFile;
        }

        /// <summary>
        /// Gets or sets the callback to use for looking up of Package information by component type.
        /// This will determine whether the component or it's package are known.
        /// /// </summary>
        public PackageInfoLookupHandler PackageInfoLookup { get; set; }

        /// <summary>
        /// Gets a read-only collection of missing package information.
        /// </summary>
        public IEnumerable<MissingPackageInfo> MissingPackages
        {
            get
            {
                return this.missingPackages;
            }
        }

        /// <summary>
        /// Registers that a component is known to used by the file being read.
        /// </summary>
        /// <param name="componentType">The identifier of the component's type.</param>
        public void RecordComponentType(string componentType)
        {
            // Each component type contributes at most one entry to a missing package's list.
            if (!this.knownComponentTypes.Contains(componentType))
            {
                // A type counts as missing when there is no callback or the callback returns null.
                if(this.PackageInfoLookup == null || this.PackageInfoLookup(componentType) == null) // Package does not exist in the backing store - don't store it against the file!
                {
                    // Types without a stored mapping are grouped under the single "Unknown"
                    // package Id.
                    string packageId = this.beltaroFile.GetPackageIdForComponentType(componentType) ?? "Unknown";

                    // SingleOrDefault relies on the list holding at most one entry per package Id,
                    // which the add below keeps by only adding when none is found.
                    var missingPackageInfo = this.missingPackages.SingleOrDefault(p => p.PackageId == packageId);
                    if(missingPackageInfo == null)
                    {
                        if (packageId == "Unknown")
                        {
                            missingPackageInfo = MissingPackageInfo.MakeUnknownMissingPackageInfo();
                        }
                        else
                        {
                            // Assumes the file holds a package row for every Id it maps a
                            // component type to; a null result would throw on the next line.
                            var missingBeltaroFilePackageInfo = this.beltaroFile.GetPackageForPackageId(packageId);
                            missingPackageInfo = new MissingPackageInfo(packageId, missingBeltaroFilePackageInfo.Name, missingBeltaroFilePackageInfo.Version);
                        }
                        this.missingPackages.Add(missingPackageInfo);
                    }

                    // Several missing types from one package accumulate on the same entry, so the
                    // save side can rebuild each type's mapping from it.
                    missingPackageInfo.UsedComponentTypes.Add(componentType);
                }

                this.knownComponentTypes.Add(componentType);
            }
        }
    }
}
