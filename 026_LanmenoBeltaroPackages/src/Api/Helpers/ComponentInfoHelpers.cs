/*
 * Finds components either in the Beltaro-tagged packages of a local NuGet repository or in a plain
 * directory, and describes each one as a ComponentInfo. For a package, a DomainInfo first gets the
 * package and its recursively resolved dependencies, each with the lib or content directories that
 * suit the framework. Then the DLLs in the component's single search directory are read with
 * Mono.Cecil, looking for public, non-abstract FunctionProvider or ServiceProvider subclasses and
 * at most one ITypeResolver. Most failures are recorded in DomainInfo.ErrorMessage, marked invalid
 * and passed to the optional logger rather than thrown. Invalid components are still returned.
 */
using Mono.Cecil;
using NuGet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.API.Extensions;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Packages.API.Helpers
{
    internal static class ComponentInfoHelpers
    {
        #region Public Methods

        /// <summary>
        /// Skips packages that aren't Beltaro-tagged. Invalid components are kept with IsValid
        /// false, and the HashSet drops entries that ComponentInfo's equality treats as duplicates.
        /// </summary>
        public static ComponentInfo[] GetComponentInfo(LocalPackageRepository repository, SemanticVersion pluginVersion, Action<string, TraceLevel> loggerCallback)
        {
            if (repository == null) throw new ArgumentNullException("repository");

            try
            {
                HashSet<ComponentInfo> result = new HashSet<ComponentInfo>();

                var packages = repository.GetPackages();
                foreach (IPackage package in packages)
                {
                    ComponentInfo componentInfo;

                    if (GetComponentInfo(repository, package, pluginVersion, loggerCallback, out componentInfo))
                        result.Add(componentInfo);
                }

                return result.ToArray();
            }
            finally
            {
                // The cache is purged in finally, so it is cleared even when scanning a package
                // throws.
                OptimizedZipPackage.PurgeCache();
            }
        }

        /// <summary>
        /// Returns false only when the directory doesn't exist. Otherwise it returns true, even
        /// when no provider types were found. The component gets a LocalPackage identity and no
        /// dependencies.
        /// </summary>
        public static bool GetComponentInfo(string pathToQuery, Action<string, TraceLevel> loggerCallback, out ComponentInfo componentInfo)
        {
            componentInfo = null;

            if (!System.IO.Directory.Exists(pathToQuery))
                return false;

            // This path has no version check, so IsValid depends only on the DLL scan.
            DomainInfo domainInfo = GetDomainInfo(pathToQuery);
            LogErrorIfDomainInfoIsInvalid(loggerCallback, domainInfo);

            componentInfo = new ComponentInfo()
            {
                IsValid = domainInfo.IsValid,
                FileName = domainInfo.FileName,
                FunctionTypeNames = domainInfo.FunctionTypeNames,
                ServiceTypeNames = domainInfo.ServiceTypeNames,
                TypeResolverTypeName = domainInfo.TypeResolverTypeName,
                Component = new ComponentPackageInfo(new ComponentInfoHelpers.LocalPackage(), domainInfo.PackageInfo.First().SearchPaths),
                Dependencies = new ComponentPackageInfo[0]
            };

            return true;
        }

        /// <summary>
        /// Returns false for untagged packages. A tagged package without a plugin dependency makes
        /// IsBeltaroPackage throw, and every other package returns true with a possibly invalid
        /// ComponentInfo.
        /// </summary>
        public static bool GetComponentInfo(LocalPackageRepository repository, IPackage packageToQuery, SemanticVersion pluginVersion, Action<string, TraceLevel> loggerCallback, out ComponentInfo componentInfo)
        {
            componentInfo = null;

            IVersionSpec pluginVersionSpec;
            if (!packageToQuery.IsBeltaroPackage(out pluginVersionSpec))
                return false;

            DomainInfo domainInfo = GetDomainInfo(repository, packageToQuery);

            if (domainInfo.IsValid)
            {
                domainInfo.IsValid = pluginVersionSpec.Satisfies(pluginVersion);
                if (!domainInfo.IsValid)
                    domainInfo.ErrorMessage = String.Format("Installed plugin version {0} does not satisfy component version {1} for package {2} {3};",
                                                            pluginVersion, pluginVersionSpec, packageToQuery.Id, packageToQuery.Version);
            }

            LogErrorIfDomainInfoIsInvalid(loggerCallback, domainInfo);

            componentInfo = new ComponentInfo()
            {
                IsValid = domainInfo.IsValid,
                FileName = domainInfo.FileName,
                FunctionTypeNames = domainInfo.FunctionTypeNames,
                ServiceTypeNames = domainInfo.ServiceTypeNames,
                TypeResolverTypeName = domainInfo.TypeResolverTypeName,
                Component = new ComponentPackageInfo(packageToQuery, domainInfo.PackageInfo.First().SearchPaths),
                Dependencies = domainInfo.PackageInfo.Skip(1).Select(p => new ComponentPackageInfo(repository.FindPackage(p.Id, p.Version), p.SearchPaths)).ToArray()
            };

            return true;
        }

        #endregion

        #region Private methods

        private static DomainInfo GetDomainInfo(string pathToQuery)
        {
            var domainInfo = new DomainInfo();

            UpdatePackageInfo(domainInfo, pathToQuery);
            UpdateTypeInfo(domainInfo);

            return domainInfo;
        }

        /// <summary>
        /// An exception from dependency resolution becomes the error message, and the DLL scan is
        /// skipped, so IsValid stays false.
        /// </summary>
        private static DomainInfo GetDomainInfo(LocalPackageRepository repository, IPackage packageToQuery)
        {
            var domainInfo = new DomainInfo();

            try
            {
                UpdatePackageInfo(domainInfo, repository, packageToQuery);
            }
            catch (Exception e)
            {
                domainInfo.ErrorMessage = e.Message;
                return domainInfo;
            }
            UpdateTypeInfo(domainInfo);

            return domainInfo;
        }

        private static void UpdatePackageInfo(DomainInfo domainInfo, string pathToQuery)
        {
            var component = new DomainPackageInfo(new LocalPackage())
            {
                SearchPaths = { pathToQuery }
            };
            // A single entry with the directory as its only search path meets
            // GetComponentSearchDirectory's rule of exactly one path.
            domainInfo.PackageInfo = Enumerable.Repeat(component, 1).ToList();
        }

        private static void UpdatePackageInfo(DomainInfo domainInfo, LocalPackageRepository repository, IPackage packageToQuery)
        {
            var domainPackages = new List<DomainPackageInfo>();

            var component = new DomainPackageInfo(packageToQuery);
            domainPackages.Add(component);
            // PackageInfo is assigned before search paths and dependencies are worked out, so the
            // queried package stays first even if that later work throws.
            domainInfo.PackageInfo = domainPackages;

            AddSearchPaths(repository, packageToQuery, component);
            CalculateDependencies(repository, packageToQuery, domainPackages);
        }

        /// <summary>
        /// Checks the DLLs in the search directory in file order. The first DLL holding any
        /// function or service provider type makes the domain valid and ends the scan.
        /// TypeResolverTypeName is reset for each DLL that reaches it, so after a match it belongs
        /// to the matching DLL.
        /// </summary>
        private static void UpdateTypeInfo(DomainInfo domainInfo)
        {
            string functionProviderFullName = typeof(FunctionProvider).FullName;
            string serviceProviderFullName = typeof(ServiceProvider).FullName;

            StringBuilder sb = new StringBuilder();
            string searchDirectory;
            // A search directory that can't be determined (no package, or not exactly one search
            // path) is recorded as the error, and no files are read.
            try
            {
                searchDirectory = domainInfo.GetComponentSearchDirectory();
            }
            catch (Exception e)
            {
                domainInfo.ErrorMessage = e.Message;
                return;
            }
            foreach (string dll in System.IO.Directory.GetFiles(searchDirectory, "*.dll"))
            {
                try
                {
                    // Load assembly with Mono.Cecil so that it doesn't cause any types to be loaded
                    AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(dll);

                    // MainModule.Types lists only top-level types, so nested classes are never
                    // candidates. These LINQ queries are lazy and are evaluated again each time
                    // they are used below.
                    var publicNonAbstractClasses = assembly.MainModule.Types.Where(type => type.IsPublic && !type.IsAbstract);
                    var functionTypes = publicNonAbstractClasses.Where(type => TypeDefinitionInheritsFrom(type, functionProviderFullName));
                    var serviceTypes = publicNonAbstractClasses.Where(type => TypeDefinitionInheritsFrom(type, serviceProviderFullName));
                    var typeResolverTypes = publicNonAbstractClasses.Where(type => IsValidTypeResolver(type));
                    // Two resolvers in one DLL throw, and the catch below records that for this
                    // DLL; scanning then moves on to the next file.
                    if (typeResolverTypes.Count() > 1)
                        throw new Exception(String.Format("Multiple type resolvers [{0}] found in [{1}].",
                            String.Join(", ", typeResolverTypes.Select(t => t.FullName).ToArray()), dll));

                    domainInfo.TypeResolverTypeName = typeResolverTypes.FirstOrDefault()?.FullName ?? String.Empty;

                    if (functionTypes.Any() || serviceTypes.Any())
                    {
                        domainInfo.FileName = dll;

                        domainInfo.FunctionTypeNames = functionTypes.Select(t => t.FullName).ToArray();
                        domainInfo.ServiceTypeNames = serviceTypes.Select(t => t.FullName).ToArray();

                        domainInfo.IsValid = true;

                        break;
                    }
                }
                catch (Exception e)
                {
                    // Per-DLL failures are collected here, including files that ReadAssembly
                    // cannot parse as .NET assemblies.
                    sb.AppendFormat("{0}: {1}{2}", dll, e, Environment.NewLine);
                }
            }

            // Collected errors are reported only when no DLL matched; if a later DLL matched,
            // earlier failures are dropped.
            if (!domainInfo.IsValid && sb.Length > 0)
                domainInfo.ErrorMessage = sb.ToString();
        }

        /// <summary>
        /// A resolver must list ITypeResolver, matched by full name, among the interfaces declared
        /// on the type itself. It also needs a public parameterless constructor.
        /// </summary>
        private static bool IsValidTypeResolver(TypeDefinition typeDefinition)
        {
            string typeResolverFullName = typeof(ITypeResolver).FullName;

            bool hasITypeResolverInterface = 
                typeDefinition.HasInterfaces &&
                typeDefinition.Interfaces.Any(i => i.FullName == typeResolverFullName);

            bool hasEmptyConstructor = false;
            if (typeDefinition.HasMethods)
            {
                hasEmptyConstructor = typeDefinition.Methods
                    .Where(method => method.IsConstructor && method.IsPublic && !method.HasParameters)
                    .Any();
            }

            return hasITypeResolverInterface && hasEmptyConstructor;
        }

        /// <summary>
        /// Walks the base chain by full name, but continues only while the base is a
        /// TypeDefinition. Example: Foo : Bar : FunctionProvider, with Bar in the same module,
        /// matches at Bar's base.
        /// </summary>
        private static bool TypeDefinitionInheritsFrom(TypeDefinition typeDefinition, string typeDefinitionFullName)
        {
            TypeReference baseType = typeDefinition.BaseType;
            if (baseType == null)
                return false;

            if (baseType.FullName == typeDefinitionFullName)
                return true;

            return (baseType is TypeDefinition) && TypeDefinitionInheritsFrom(baseType as TypeDefinition, typeDefinitionFullName);            
        }

        /// <summary>
        /// Goes depth-first through the dependencies that suit the framework. Each resolved package
        /// is appended after its parent and before its own dependencies. There is no visited set,
        /// so a package reached through two parents is added twice.
        /// </summary>
        private static void CalculateDependencies(LocalPackageRepository repository, IPackage packageToQuery, IList<DomainPackageInfo> domainPackages)
        {
            foreach (PackageDependency dependency in packageToQuery.GetCompatiblePackageDependencies(LocalResources.FrameworkVersion))
            {
                IPackage dependencyPackage = repository.ResolveDependency(dependency, false, false);
                if (dependencyPackage == null)
                    throw new Exception(String.Format("Cannot resolve dependency [{0}] in package [{1}].", dependency.Id, packageToQuery.Id));

                var dependencyInfo = new DomainPackageInfo(dependencyPackage);
                domainPackages.Add(dependencyInfo);

                AddSearchPaths(repository, dependencyPackage, dependencyInfo);
                CalculateDependencies(repository, dependencyPackage, domainPackages);
            }
        }

        /// <summary>
        /// Adds at most two directories, one for lib files and then one for content files. Each is
        /// the directory of the first compatible file, if that file exists under the package's
        /// install path. A component with both kinds gets two paths, which
        /// GetComponentSearchDirectory rejects.
        /// </summary>
        private static void AddSearchPaths(LocalPackageRepository repository, IPackage package, DomainPackageInfo domainPackage)
        {
            List<string> searchPaths = new List<string>();

            Action<IEnumerable<IPackageFile>> addCompatibleDirectory = files =>
            {
                IEnumerable<IPackageFile> compatibleFiles;
                if (!VersionUtility.TryGetCompatibleItems(LocalResources.FrameworkVersion, files, out compatibleFiles))
                    return;

                IPackageFile firstFile = compatibleFiles.FirstOrDefault();
                if (firstFile == null)
                    return;

                // Example: install path "repo\Pkg.1.0" and file "lib\net45\A.dll" give the search
                // path "repo\Pkg.1.0\lib\net45".
                string filePath = System.IO.Path.Combine(repository.PathResolver.GetInstallPath(package), firstFile.Path);
                if (System.IO.File.Exists(filePath))
                    searchPaths.Add(System.IO.Path.GetDirectoryName(filePath));
            };

            addCompatibleDirectory(package.GetLibFiles());
            addCompatibleDirectory(package.GetContentFiles());

            domainPackage.SearchPaths = searchPaths;
        }

        /// <summary>
        /// Logs only when a callback is given, the domain is invalid and a message exists.
        /// </summary>
        private static void LogErrorIfDomainInfoIsInvalid(Action<string, TraceLevel> loggerCallback, DomainInfo domainInfo)
        {
            if (loggerCallback == null || domainInfo.IsValid || String.IsNullOrEmpty(domainInfo.ErrorMessage))
                return;

            loggerCallback(domainInfo.ErrorMessage, TraceLevel.Error);
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Mutable state passed from package resolution to the DLL scan and then to ComponentInfo
        /// creation. Its empty defaults mean an unscanned domain yields empty names.
        /// </summary>
        private class DomainInfo
        {
            public bool IsValid { get; set; }

            public List<DomainPackageInfo> PackageInfo { get; set; } = new List<DomainPackageInfo>();

            public string FileName { get; set; } = string.Empty;

            public string[] FunctionTypeNames { get; set; } = new string[0];

            public string[] ServiceTypeNames { get; set; } = new string[0];

            public string TypeResolverTypeName { get; set; } = string.Empty;

            public string ErrorMessage { get; set; } = string.Empty;

            public string GetComponentSearchDirectory()
            {
                // The 'main DLL' contains the definition of the component, so 
                // it should be in the first position (the first package) and
                // within that, it should be in the first 'search path'

                if (PackageInfo?.Count < 1)
                    throw new Exception("PackageInfo contains an invalid number of elements.");

                // The first package is the component itself; any later entries are dependencies.
                DomainPackageInfo firstPackage = PackageInfo.First();

                if (firstPackage?.SearchPaths?.Count != 1)
                    throw new Exception(string.Format("SearchPaths for {0} contains an invalid number of elements.", firstPackage?.Id));

                return firstPackage.SearchPaths.First();
            }
        }

        /// <summary>
        /// Copies Id and Version from the package. SearchPaths starts empty until AddSearchPaths or
        /// an initializer fills it.
        /// </summary>
        private class DomainPackageInfo
        {
            public DomainPackageInfo(IPackageName package)
            {
                this.Id = package.Id;
                this.Version = package.Version;
                this.SearchPaths = new List<string>();
            }

            public string Id { get; set; }

            public SemanticVersion Version { get; set; }

            public List<string> SearchPaths { get; set; }
        }

        /// <summary>
        /// Identity used for directory components. Only Id, Title and Version can be read, and
        /// every other metadata member throws NotSupportedException.
        /// </summary>
        private class LocalPackage : IPackageMetadata, IPackageName
        {
            public IEnumerable<string> Authors => throw new NotSupportedException();

            public string Copyright => throw new NotSupportedException();

            public IEnumerable<PackageDependencySet> DependencySets => throw new NotSupportedException();

            public string Description => throw new NotSupportedException();

            public bool DevelopmentDependency => throw new NotSupportedException();

            public IEnumerable<FrameworkAssemblyReference> FrameworkAssemblies => throw new NotSupportedException();

            public Uri IconUrl => throw new NotSupportedException();

            public string Language => throw new NotSupportedException();

            public Uri LicenseUrl => throw new NotSupportedException();

            public Version MinClientVersion => throw new NotSupportedException();

            public IEnumerable<string> Owners => throw new NotSupportedException();

            public ICollection<PackageReferenceSet> PackageAssemblyReferences => throw new NotSupportedException();

            public Uri ProjectUrl => throw new NotSupportedException();

            public string ReleaseNotes => throw new NotSupportedException();

            public bool RequireLicenseAcceptance => throw new NotSupportedException();

            public string Summary => throw new NotSupportedException();

            public string Tags => throw new NotSupportedException();

            /// <summary>
            /// A new GUID is made for each instance, so two directory components never share an Id.
            /// </summary>
            public string Id { get; private set; } = Guid.NewGuid().ToString();

            public string Title { get; private set; } = "Local package";

            public SemanticVersion Version { get; private set; } = new SemanticVersion("1.0.0.0");
        }

        #endregion
    }
}
