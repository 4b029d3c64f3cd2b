using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Lanmeno.Beltaro.Packages.Api.Client;

namespace Lanmeno.IxnoTo.Api.Debug;

/// <summary>
/// Provides a way of loading and unloading a specific version of a Beltaro component so that the debugger can be used to
/// debug multiple versions at the same time.
/// </summary>
internal sealed class SolutionAssemblyLoadContext : PackageAssembliesLoadContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SolutionAssemblyLoadContext" /> class.
    /// </summary>
    /// <param name="assemblyPath">The assembly path.</param>
    /// <param name="packagesInUse">Packages referenced in the current solution.</param>
    public SolutionAssemblyLoadContext(
        string assemblyPath,
        IEnumerable<BeltaroPackage> packagesInUse)
        : base(() => packagesInUse)
    {
        // When the IDE changes the extension, that extension now needs to be loaded into this context while Runtime
        // keeps the old one loaded into another. Therefore, the load needs to be done by streaming so that the IDE has
        // a write link independent of the read link being used to load.
        using var assemblymStream = File.Open(
            assemblyPath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.ReadWrite);

        // The using disposes the stream when the constructor returns, so the file is held open
        // only during the load. FileShare.ReadWrite lets another writer replace the file
        // meanwhile.
        this.Assembly = this.LoadFromStream(assemblymStream);
    }

    /// <summary>
    /// Gets the assembly.
    /// </summary>
    /// <value>
    ///     The assembly.
    /// </value>
    public Assembly Assembly { get; }
}
