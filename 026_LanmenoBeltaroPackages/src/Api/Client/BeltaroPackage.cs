using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Packages.Api.Client;

/// <summary>
/// Represents a package that Beltaro can interact with.
/// </summary>
public abstract class BeltaroPackage
{
    private readonly IPackage package;
    /// <summary>
    /// The load context is created only when the assembly is first needed, so listing packages does
    /// not load their code.
    /// </summary>
    private readonly Lazy<BeltaroPackageLoadContext> loadContext;

    internal BeltaroPackage(IPackage package, string entryAssemblyFilePath, Func<AssemblyName, bool> resolveInLoadContext, PackageLoadContextProvider packageLoadContextProvider)
    {
        this.package = package;
        // ResolvePaths is read when the context is created, not when the package is constructed.
        loadContext = new(() => packageLoadContextProvider.GetLoadContext(this, entryAssemblyFilePath, ResolvePaths.ToArray(), resolveInLoadContext, package is DebugPluginPackage));
    }

    /// <summary>
    /// Gets the package's identity.
    /// </summary>
    public PackageIdentity Identity => package.Identity;

    /// <summary>
    /// Gets the package's display name.
    /// </summary>
    public string Title => package.Title;

    /// <summary>
    /// Gets the package's primary assembly.
    /// </summary>
    public Assembly Assembly => loadContext.Value.Assembly;

    /// <summary>
    /// Gets the directories of the resolve paths of the primary assembly and its dependency assemblies.
    /// </summary>
    public IEnumerable<string> ResolvePaths => package.LocalResolvePaths.Concat(package.DependencyResolvePaths);

    /// <summary>
    /// Gets the directories of the dependency resolve paths of the primary assembly and its dependency assemblies.
    /// </summary>
    public IEnumerable<string> DependencyResolvePaths => package.DependencyResolvePaths;

    /// <summary>
    /// Equality and hashing use only the package Id, ignoring case and version, so two versions of
    /// the same package count as equal.
    /// </summary>
    public override bool Equals(object? obj) =>
        obj is BeltaroPackage beltaroPackage && beltaroPackage.Identity.Id.Equals(Identity.Id, StringComparison.InvariantCultureIgnoreCase);

    public override int GetHashCode() =>
        Identity.Id.ToLower().GetHashCode();

    /// <summary>
    /// Tries to resolve the assembly (and its dependency assemblies) of the package.
    /// </summary>
    /// <param name="assemblyName">The details of the assembly to resolve.</param>
    /// <param name="assembly">When the assembly is resolved this variable refers to the resolved assembly.</param>
    /// <returns>true if the assembly is resolved otherwise false.</returns>
    internal bool TryResolve(AssemblyName assemblyName, [NotNullWhen(true)] out Assembly? assembly)
    {
        // The load context is only created or asked once a matching file exists in the resolve
        // paths. This keeps requests for unrelated assemblies from creating this package's
        // context.
        assembly = ContainsAssemblyFile(assemblyName) ? loadContext.Value.LoadFromAssemblyName(assemblyName) : null;
        return assembly != null;
    }

    /// <summary>
    /// Tests whether one of the resolve paths of the primary assembly or its dependency assemblies
    /// contains a specified assembly file.
    /// </summary>
    /// <param name="assemblyName">The details of the assembly to search for.</param>
    /// <returns>true if the assembly file is found otherwise false.</returns>
    private bool ContainsAssemblyFile(AssemblyName assemblyName)
    {
        // Only a file named after the assembly with a .dll extension counts; each call searches
        // the disk again.
        var fileName = assemblyName?.Name + ".dll";
        return ResolvePaths.SelectMany(path => Directory.GetFiles(path, fileName)).FirstOrDefault() is not null;
    }
}
