/*
 * Gives each package its own named assembly load context, which loads the package's entry assembly
 * and then resolves that assembly's dependencies from the package's search directories. Each time
 * the runtime asks this context for a managed dependency, Load first asks IgnoreAssembly whether
 * the host should supply it; returning null lets the default context resolve it instead. The host
 * supplies an assembly when it is a shared interface assembly, when the host's directory holds an
 * equal or newer file version, or when a runtime framework directory holds a suitable copy. Native
 * libraries are looked up in the same search directories.
 */
using Lanmeno.Beltaro.Packages.Api.Extensions;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Reflection;
using NuGet.Packaging.Core;
using Version = System.Version;

namespace Lanmeno.Beltaro.Packages.Api.Client
{
    internal class BeltaroPackageLoadContext : AssemblyLoadContext
    {
        /// <summary>
        /// Scanned in order for both managed and native dependencies; the first file with a
        /// matching name wins.
        /// </summary>
        private readonly string[] searchDirectories;
        /// <summary>
        /// Consulted only after a file is found; false or a throwing callback makes Load return
        /// null, and a null delegate allows loading.
        /// </summary>
        private readonly Func<AssemblyName, bool> resolveInLoadContext;
        private readonly bool isDebugPackage;

        /// <summary>
        /// Exact names that always go to the host, whatever isDebugPackage or the file versions
        /// say.
        /// </summary>
        private static readonly string[] assembliesToIgnore =
        {
            "Lanmeno.Beltaro.Interfaces.Compilation",
            "Lanmeno.Beltaro.Interfaces.Persistence",
            "Lanmeno.Beltaro.Interfaces.Plugin",
            "Lanmeno.Beltaro.Interfaces.StandardComponent",
            "Lanmeno.Beltaro.Interfaces.Async"
        };

        /// <summary>
        /// Split on ';' on Windows and on ':' elsewhere; empty when the host reports no value, and
        /// then IsNativeDll never matches.
        /// </summary>
        private static readonly string[] nativeDllDirectories
            = ((string)AppContext.GetData("NATIVE_DLL_SEARCH_DIRECTORIES"))?.Split(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ';' : ':', StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();

        public BeltaroPackageLoadContext(PackageIdentity packageIdentity, string fileName, string[] searchDirectories, Func<AssemblyName, bool> resolveInLoadContext, bool isDebugPackage, bool isCollectible)
            : base(packageIdentity.ToString(), isCollectible)
        {
            // The entry assembly lives in this context, and its dependencies arrive through Load
            // when the runtime first needs them.
            Assembly = LoadFromAssemblyPath(fileName);
            this.searchDirectories = searchDirectories;
            this.resolveInLoadContext = resolveInLoadContext;
            this.isDebugPackage = isDebugPackage;
        }

        public Assembly Assembly { get; }

        /// <summary>
        /// The ignore rules are checked first, so a host-supplied assembly counts as contained even
        /// though it lives in another context.
        /// </summary>
        internal bool ContainsAssemblyOrIsIgnoredAssembly(Assembly assembly)
        {
            var assemblyName = assembly.GetName();
            if (IgnoreAssembly(assemblyName))
                return true;

            var loadContext = GetLoadContext(assembly);
            return loadContext == this;
        }

        protected override Assembly? Load(AssemblyName assemblyName)
        {
            if (IgnoreAssembly(assemblyName))
                return null;

            try
            {
                var fileName = assemblyName.Name + ".dll";
                // Only the top level of each directory is searched, and a missing directory
                // throws, which the catch turns into null. With directories [a, b], a request for
                // Foo loads a/Foo.dll if present, else b/Foo.dll.
                var file = searchDirectories.SelectMany(path => Directory.GetFiles(path, fileName)).FirstOrDefault();
                return file != null && (resolveInLoadContext?.Invoke(assemblyName) ?? true) ? LoadFromAssemblyPath(file) : null;
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Looks for the exact requested file name; a zero handle lets the runtime continue with
        /// its default native probing.
        /// </summary>
        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            try
            {
                var file = searchDirectories.SelectMany(path => Directory.GetFiles(path, unmanagedDllName)).FirstOrDefault();
                return file != null ? LoadUnmanagedDllFromPath(file) : nint.Zero;
            }
            catch
            {
                // ignored
            }

            return default;
        }

        /// <summary>
        /// If any clause is true, the request goes to the host; only when all are false does Load
        /// probe the package directories.
        /// </summary>
        private bool IgnoreAssembly(AssemblyName assemblyName)
        {
            // Assemblies starting with Lanmeno.Beltaro.Interfaces.Plugins are shared with the host
            // unless the package is a debug package, in which case its own copy may be loaded.
            return assemblyName.Name == null || assembliesToIgnore.Contains(assemblyName.Name) ||
                   !(isDebugPackage || !assemblyName.Name.StartsWith("Lanmeno.Beltaro.Interfaces.Plugins")) ||
                   ShouldLoadLocalDll(assemblyName) || IsNativeDll(assemblyName);
        }

        // If our local version is newer or equal than (matching or higher revision than) the assembly we are trying to load, we want to use our local version.
        private static bool ShouldLoadLocalDll(AssemblyName assemblyName)
        {
            // These names are never taken from the host's directory, so the package's own copy is
            // used unless another rule applies.
            if (assemblyName.Name == "nunit.framework" || assemblyName.Name == "System.CodeDom" ||
                assemblyName.Name.StartsWith("Microsoft.CodeAnalysis") || assemblyName.Name.StartsWith("Lanmeno.Beltaro.Sdk."))
                return false;
            var dllName = assemblyName.Name + ".dll";
            var localAssemblyFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                dllName);
            if (!File.Exists(localAssemblyFileName))
                return false; // No .dll found
            var localAssemblyVersion =
                WithRevision(Version.Parse(FileVersionInfo.GetVersionInfo(localAssemblyFileName).FileVersion), 0);
            return localAssemblyVersion >= assemblyName.Version;
        }

        private static bool IsNativeDll(AssemblyName assemblyName)
        {
            var dllName = assemblyName.Name + ".dll";
            // Only the first directory that holds the file decides; later directories are not
            // checked even if that copy is rejected.
            foreach (var dir in nativeDllDirectories)
            {
                var file = Path.Combine(dir, dllName);
                if (File.Exists(file))
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(file);
                    var version = new Version(versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart);
                    // The framework copy must be at least the requested version, built from
                    // product parts with revision 0. It must also match the running runtime's
                    // version exactly, belong to Microsoft.Extensions, or pass IsPortableAssembly.
                    return WithRevision(version, 0) >= assemblyName.Version && (version == Environment.Version
                        || assemblyName.Name.StartsWith("Microsoft.Extensions.") || IsPortableAssembly(file));
                }
            }
            return false;
        }

        private static Version WithRevision(Version version, int revision)
            => new(version.Major, version.Minor, version.Build, revision);

        /// <summary>Inspects the PE headers of the file; returns true when the headers cannot be read or the inspected data directory entry is zero.</summary>
        internal static bool IsPortableAssembly(string fileName)
        {
            using (Stream input = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(input))
                {
                    if (input.Length < 64)
                        return true;
                    // Offset 0x3C of the DOS header holds the file offset of the PE signature; a
                    // zero value falls back to 0x80.
                    input.Position = 0x3C;
                    var peHeaderStart = reader.ReadUInt32();
                    if (peHeaderStart == 0)
                        peHeaderStart = 0x80;
                    // Leaves at least 256 bytes after the signature so the reads below stay inside
                    // the file.
                    if (peHeaderStart > input.Length - 256)
                        return true;
                    input.Position = peHeaderStart;
                    if (reader.ReadUInt32() != 0x00004550)
                        return true;
                    // Skips the 20-byte COFF file header to reach the optional-header magic, which
                    // is 0x10b for PE32 and 0x20b for PE32+.
                    input.Position += 20;
                    ushort flag = reader.ReadUInt16();
                    switch (flag)
                    {
                        case 0x10b:
                        case 0x20b:
                            // 232 = 4 (signature) + 20 (file header) + 96 (PE32 optional fields) +
                            // 14 x 8, and PE32+ uses 112 in place of 96, so both land on
                            // data-directory entry 14, the CLR runtime header; a zero RVA there
                            // means the file has no managed header.
                            var dataDirectoryStart = (ushort)(peHeaderStart + (flag == 0x10b ? 232 : 248));
                            input.Position = dataDirectoryStart;
                            return reader.ReadUInt32() == 0;
                        default:
                            return true;
                    }
                }
            }
        }
    }
}
