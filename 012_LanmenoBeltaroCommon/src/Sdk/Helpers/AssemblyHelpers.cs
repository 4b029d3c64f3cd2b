/*
 * Resolves assemblies that the runtime fails to find by itself, by handling the current
 * AppDomain's AssemblyResolve event. Each failed load goes through three steps in turn: an
 * optional version redirect, a search of already loaded assemblies, and then a search of
 * registered directories for a file named after the assembly. Strong-named requests need a
 * matching version, or a substitute version when a setting allows one. Other requests take the
 * highest version available. Resolve paths and redirects are static lists shared by every caller,
 * and they change only through the Register and Unregister methods.
 */
namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Reflection;
    using Mono.Cecil;

    /// <summary>
    /// Assembly helpers.
    /// </summary>
    public static class AssemblyHelpers
    {
        private static readonly IList<string> resolvePaths;
        /// <summary>
        /// Redirects are keyed by simple name (ignoring case) and exact from-version, and at most
        /// one entry exists per key.
        /// </summary>
        private static readonly IList<(string simpleAssemblyName, Version fromVersion, Version toVersion)> redirects;

        /// <summary>
        /// Initialises a new instance of <see cref="AssemblyHelpers"/>.
        /// </summary>
        static AssemblyHelpers()
        {
            resolvePaths = new List<string>();
            redirects = new List<(string simpleAssemblyName, Version fromVersion, Version toVersion)>();

            // The static constructor runs before the first member access, so calling any Register
            // method is enough to install the handler; nothing here removes it.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Returns an array of all registered resolve paths.
        /// </summary>
        public static string[] ResolvePaths
        {
            get { return resolvePaths.ToArray(); }
        }

        /// <summary>
        /// Registers one or more directories in which Assemblies should be resolved.
        /// </summary>
        /// <param name="paths"></param>
        public static void RegisterResolvePaths(params string[] paths)
        {
            foreach (string path in paths)
            {
                // A path that does not exist at registration time is dropped silently, and a path
                // already present in any casing is not added twice.
                if (Directory.Exists(path) && !resolvePaths.Contains(path, StringComparer.InvariantCultureIgnoreCase))
                    resolvePaths.Add(path);
            }
        }

        /// <summary>
        /// Unregisters one or more directories in which Assemblies should be resolved.
        /// </summary>
        /// <param name="paths"></param>
        public static void UnregisterResolvePaths(params string[] paths)
        {
            foreach (string path in paths)
            {
                if (resolvePaths.Contains(path, StringComparer.InvariantCultureIgnoreCase))
                {
                    resolvePaths.Remove(path);
                }
            }
        }

        /// <summary>
        /// Registers an assembly redirect.
        /// </summary>
        /// <param name="simpleAssemblyName">The assembly name being redirected (without version or public key token)</param>
        /// <param name="fromVersion">The version being redirected</param>
        /// <param name="toVersion">The version to redirect to</param>
        public static void RegisterRedirect(string simpleAssemblyName, Version fromVersion, Version toVersion)
        {
            // The list holds value tuples, so when nothing matches the result is a default tuple
            // whose name is null; that null name signals that no redirect exists yet.
            var existingRedirect = redirects.SingleOrDefault(r => r.simpleAssemblyName.Equals(simpleAssemblyName, StringComparison.InvariantCultureIgnoreCase) && r.fromVersion == fromVersion);
            if (existingRedirect.simpleAssemblyName != null)
                throw new Exception($"An assembly redirect is already registered for {simpleAssemblyName} with version {existingRedirect.fromVersion}.");

            redirects.Add((simpleAssemblyName, fromVersion, toVersion));
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var assemblyName = new AssemblyName(args.Name);
                // This is computed before any redirect rewrites the version; the token decides
                // whether the later matching uses the full name or only the simple name.
                var hasStrongName = assemblyName.GetPublicKeyToken()?.Length > 0;

                if (assemblyName.Version != null && HasRedirect(assemblyName, out var toVersion))
                {
                    assemblyName.Version = toVersion;
                }

                if (TryGetFromLoadedAssemblies(assemblyName, hasStrongName, out var assembly))
                {
                    return assembly;
                }

                if (TryGetFromResolvePaths(assemblyName, hasStrongName, out assembly))
                {
                    return assembly;
                }

                return null;
            }
            catch
            {
                // Any exception inside the handler becomes null, so the runtime reports its usual
                // load failure instead of the handler's error.
                return null;
            }
        }

        private static bool TryGetFromLoadedAssemblies(AssemblyName assemblyName, bool hasStrongName, out Assembly assembly)
        {
            // Strong-named requests need an exact full-name match, covering name, version, culture
            // and token. Other requests take the highest loaded version with the same simple name,
            // whatever version was asked for.
            if (hasStrongName)
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().FullName == assemblyName.FullName);
            else
                assembly = AppDomain.CurrentDomain.GetAssemblies().OrderByDescending(a => a.GetName().Version).FirstOrDefault(a => a.GetName().Name == assemblyName.Name);

            return assembly != null;
        }

        private static bool TryGetFromResolvePaths(AssemblyName assemblyName, bool hasStrongName, out Assembly assembly)
        {
            assembly = null;
            var fileName = assemblyName.Name + ".dll";

            // Only the top level of each directory is searched, for a file named exactly as the
            // simple name plus .dll. The query is lazy, so each later enumeration scans the
            // directories again.
            IEnumerable<string> assemblyFiles = resolvePaths.SelectMany(path => Directory.GetFiles(path, fileName));
            if (!assemblyFiles.Any())
                return false;

            if (hasStrongName)
                return TryGetAssemblyWithExactVersion(assemblyName, assemblyFiles, out assembly);

            return TryGetAssemblyWithHighestVersion(assemblyFiles, out assembly);
        }

        private static bool TryGetAssemblyWithExactVersion(AssemblyName assemblyName, IEnumerable<string> files, out Assembly assembly)
        {
            assembly = null;
            if (files.Any())
            {
                var assemblies = GetAssemblyVersions(files);

                var assemblyEqualOrHigherVersion = assemblies
                    .Where(a => a.Item2 >= assemblyName.Version)
                    .OrderBy(a => a.Item2)
                    .FirstOrDefault();

                var allowMissingPackageUpdates = Sdk.Configuration.AllowMissingPackageUpdates;
                // When no version is high enough, the setting allows a fallback to the highest
                // version present, such as 1.5 when only 1.5 exists; otherwise nothing is loaded
                // and false is returned.
                if (assemblyEqualOrHigherVersion == null && allowMissingPackageUpdates)
                {
                    assemblyEqualOrHigherVersion = assemblies.OrderByDescending(a => a.Item2).FirstOrDefault();
                }

                if (assemblyEqualOrHigherVersion != null)
                {
                    string assemblyPath = assemblyEqualOrHigherVersion.Item1;
                    Version version = assemblyEqualOrHigherVersion.Item2;

                    // When the chosen file's version differs from the request, an assembly with
                    // that version may already be loaded; reusing it avoids loading the same
                    // identity again from disk.
                    if (assemblyName.Version != version)
                    {
                        var newAssemblyName = (AssemblyName)assemblyName.Clone();
                        newAssemblyName.Version = version;
                        if (TryGetFromLoadedAssemblies(newAssemblyName, true, out var loadedAssembly))
                        {
                            assembly = loadedAssembly;
                        }
                    }

                    if (assembly == null)
                    {
                        assembly = Assembly.LoadFrom(assemblyPath);
                    }
                }
            }

            return assembly != null;
        }

        private static bool TryGetAssemblyWithHighestVersion(IEnumerable<string> files, out Assembly assembly)
        {
            assembly = null;
            int fileCount = files.Count();
            // A single candidate is loaded without its version being read; several candidates are
            // compared by version and the highest one is loaded.
            if (fileCount == 1)
            {
                assembly = Assembly.LoadFrom(files.First());
            }
            else if (fileCount > 1)
            {
                var assemblies = GetAssemblyVersions(files);
                string assemblyPath = assemblies.OrderByDescending(a => a.Item2).First().Item1;
                assembly = Assembly.LoadFrom(assemblyPath);
            }

            return assembly != null;
        }

        private static HashSet<Tuple<string, Version>> GetAssemblyVersions(IEnumerable<string> files)
        {
            var assemblies = new HashSet<Tuple<string, Version>>();
            foreach (var filePath in files)
            {
                Version version = null;
                try
                {
                    // Mono.Cecil reads the version from metadata without loading the file into the
                    // domain. If that fails, GetAssemblyName is tried, and a file whose version
                    // cannot be read at all ranks lowest as 0.0.0.0.
                    using (var asmDef = AssemblyDefinition.ReadAssembly(filePath))
                    {
                        version = asmDef.Name.Version;
                    }
                }
                catch
                {
                    try
                    {
                        version = AssemblyName.GetAssemblyName(filePath).Version;
                    }
                    catch
                    {
                        version = new Version(0, 0, 0, 0);
                    }
                }

                assemblies.Add(Tuple.Create(filePath, version));
            }

            return assemblies;
        }

        private static bool HasRedirect(AssemblyName assemblyName, out Version toVersion)
        {
            // When nothing matches, the result is a default tuple with a null toVersion, which
            // makes the method return false.
            Version v = redirects.FirstOrDefault(r => r.simpleAssemblyName.Equals(assemblyName.Name, StringComparison.InvariantCultureIgnoreCase) && r.fromVersion == assemblyName.Version).toVersion;
            toVersion = v;
            return toVersion != null;
        }
    }
}
