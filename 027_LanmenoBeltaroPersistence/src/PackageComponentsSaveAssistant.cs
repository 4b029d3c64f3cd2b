namespace Lanmeno.Beltaro.Persistence
{
    using Model;
    using System.Collections.Generic;
    using System.Linq;
    using static global::Lanmeno.Beltaro.Persistence.Store;

    /// <summary>
    /// Handles the processing of component types that will be stored against packages.
    /// </summary>
    internal class PackageComponentsSaveAssistant
    {
        /// <summary>
        /// A set of component types that we already know about.
        /// </summary>
        private HashSet<string> knownComponentTypes = new HashSet<string>();
        /// <summary>
        /// A set containing Id's of packages that we know about.
        /// </summary>
        private HashSet<string> knownPackageIds = new HashSet<string>();
        /// <summary>
        /// A lookup for unknown, but used, package id's to MissingPackage instances.
        /// </summary>
        private Dictionary<string, Domain.MissingPackageInfo> componentTypeToMissingPackageInfoMap;
        /// <summary>
        /// An IBeltaroFile instance to which the package / component type mappings will be added.
        /// </summary>
        private IBeltaroFile beltaroFile;

        /// <summary>
        /// Creates a new instance of the PackageComponentsSaveAssistant class.
        /// </summary>
        /// <param name="beltaroFile">An IBeltaroFile instance to which the package / component type mappings will be added.</param>
        /// <param name="missingPackages">
        /// MissingPackage instances are used to provide additional information about packages which are not installed
        /// when handling components used by unknown packages.
        /// </param>
        public PackageComponentsSaveAssistant(IBeltaroFile beltaroFile,
                IEnumerable<Domain.MissingPackageInfo> missingPackages) : base()
        {
            // The file reference is kept so packages and mappings can be written as component
            // types are registered.
            this.beltaroFile = beltaroFile;
            this.componentTypeToMissingPackageInfoMap = new Dictionary<string, Domain.MissingPackageInfo>();
            // A component type listed by two missing packages throws here, because Dictionary.Add
            // rejects duplicate keys; each type must map to exactly one missing package.
            foreach (var mp in missingPackages)
                foreach (string s in mp.UsedComponentTypes)
                    this.componentTypeToMissingPackageInfoMap.Add(s, mp);
        }

        /// <summary>
        /// Gets or sets the callback to use for looking up of Package information by component type.  If the 
        /// callback is successful, an appropriate Package instance will be added to the BeltaroFile and a 
        /// component / package mapping stored.
        /// </summary>
        public PackageInfoLookupHandler PackageInfoLookup { get; set; }

        /// <summary>
        /// Registers a component type as being used, therefore making it a record in the resulting file.
        /// </summary>
        /// <param name="componentType">Component type used by the beltaro file being saved.</param>
        public void RegisterComponentType(string componentType)
        {
            // Each component type is processed once, so the lookup and any file writes happen at
            // most once per type however often it is registered.
            if (!this.knownComponentTypes.Contains(componentType))
            {
                // The installed package wins; the missing-package entry is only consulted when
                // there is no callback or it returns null.
                Package package = this.PackageInfoLookup == null ? null : this.PackageInfoLookup(componentType);

                // If we still don't have a package, use a registered missing package and create a dummy package for it.
                if (package == null && this.componentTypeToMissingPackageInfoMap.ContainsKey(componentType))
                {
                    var mp = this.componentTypeToMissingPackageInfoMap[componentType];
                    package = new Package { Id = mp.PackageId, Name = mp.PackageName, Version = mp.Version };
                }

                // A type with no installed package and no missing-package entry gets no mapping,
                // but is still marked known below so it is not looked up again.
                if (package != null)
                {
                    // Add the Package first of all. We don't want a component / package mapping if we 
                    // don't have the package saved to the file.  Never re-add built-in package.
                    if (!this.knownPackageIds.Contains(package.Id))
                    {
                        // This is a reference comparison, so only the exact BuiltIn instance is
                        // skipped; a placeholder package with the same Id would still be written.
                        if (package != Package.BuiltIn)
                            this.beltaroFile.AddPackages(package);

                        // The Id is recorded even for the built-in package, so later built-in
                        // types skip this block.
                        this.knownPackageIds.Add(package.Id);
                    }

                    // Don't bother adding a mapping for built-in components, as they will always be available.
                    if (package != Package.BuiltIn)
                        this.beltaroFile.AddComponentTypePackage(new ComponentTypePackage { ComponentType = componentType, PackageId = package.Id });
                }

                // Marked known whether or not a package was found, which keeps repeat
                // registrations cheap.
                this.knownComponentTypes.Add(componentType);
            }
        }
    }
}
