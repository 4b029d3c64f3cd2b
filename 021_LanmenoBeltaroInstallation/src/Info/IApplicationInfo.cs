using System;
using System.Runtime.Versioning;

namespace Lanmeno.Beltaro.Installation.Info
{
    /// <summary>
    /// Interface for Lanmeno Beltaro application information.
    /// </summary>
    public interface IApplicationInfo
    {
        /// <summary>
        /// Gets the version of the Beltaro application.
        /// </summary>
        Version ApplicationVersion { get; }
        /// <summary>
        /// Gets any suffix to append to the version number (such as vNext).
        /// </summary>
        string ApplicationVersionSuffix { get; }
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.Plugin assembly.
        /// </summary>
        Version PluginVersion { get; }
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.StandardComponent assembly.
        /// </summary>
        Version StandardPluginVersion { get; }
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.Async assembly.
        /// </summary>
        Version AsyncPluginVersion { get; }
        /// <summary>
        /// Gets the version of the Lanmeno.Beltaro.Interfaces.Compilation assembly.
        /// </summary>
        Version CompilationVersion { get; }
        /// <summary>
        /// Gets the .NET framework version that the Beltaro application binaries are compiled against.
        /// </summary>
        FrameworkName FrameworkVersion { get; }
        /// <summary>
        /// Gets an identifier that is unique to this Beltaro installation.
        /// </summary>
        string InstallationId { get; }
        /// <summary>
        /// Gets the Id of the package to use for installation.
        /// </summary>
        string InstallationPackageId { get; }
        /// <summary>
        /// Gets a value indicating whether or not the Beltaro application is vNext - will support latest Beltaro version, including preview releases.
        /// </summary>
        bool IsVNext { get; }
    }
}
