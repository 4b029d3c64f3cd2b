using Lanmeno.Beltaro.Installation.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;

namespace Lanmeno.Beltaro.Installation
{
    /// <summary>
    /// Local paths and version information of the installation.
    /// </summary>
    public static class LocalResources
    {
        private const string Manufacturer = "Lanmeno";
        private const string Product = "Beltaro";
        private static FileVersionInfo applicationVersionInfo;

        static LocalResources()
        {
            var assembly = typeof(LocalResources).Assembly;

            FrameworkVersion = new FrameworkName(".NETFramework", new Version(4, 5, 2));
            applicationVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

            var productMajorVersion = applicationVersionInfo.ProductMajorPart.ToString();
            // Only the major product version is in the folder name, e.g. product 5.2.1 gives
            // "Lanmeno\Beltaro 5", so minor updates share data.
            var companyProduct = Path.Combine(Manufacturer, $"{Product} {productMajorVersion}");

            // CodeBase is a URI; LocalPath turns it into a file path before taking the directory.
            AppPath = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);

            // Ensure our per-user AppData folder exists
            UserAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), companyProduct);
            Directory.CreateDirectory(UserAppDataPath);

            // Ensure our common AppData folder exists
            CommonAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create), companyProduct);
            // This must run before PackageInstallPath is read, since its default is built from
            // CommonAppDataPath.
            Directory.CreateDirectory(CommonAppDataPath);

            // Ensure our install path exists
            Directory.CreateDirectory(PackageInstallPath);
        }

        /// <summary>
        /// Returns the full path to the folder of the currently executing assembly, where dependencies are stored.
        /// </summary>
        public static readonly string AppPath;

        /// <summary>
        /// Application version.
        /// </summary>
        public static System.Version ApplicationVersion
        {
            // A configured "ApplicationVersion" value takes the place of the file's product
            // version; it must parse as a Version or this throws.
            get { return new System.Version(ConfigurationHelpers.GetConfigValue<string>(applicationVersionInfo.ProductVersion, "ApplicationVersion")); }
        }

        /// <summary>
        /// The root folder to install NuGet plugin packages.
        /// </summary>
        public static string PackageInstallPath
        {
            // The configured path may be relative; GetFullPath resolves it against the current
            // directory.
            get { return Path.GetFullPath(ConfigurationHelpers.GetConfigValue<string>(Path.Combine(CommonAppDataPath, "Packages"), "PackageInstallPath")); }
        }

        /// <summary>
        /// User-specific Beltaro application data folder.
        /// </summary>
        public static readonly string UserAppDataPath;

        /// <summary>
        /// Common Beltaro application data folder.
        /// </summary>
        public static readonly string CommonAppDataPath;

        /// <summary>
        /// The version of .NET that Beltaro is targeting.
        /// </summary>
        public static readonly FrameworkName FrameworkVersion;

        /// <summary>
        /// The ID of the NuGet package which can update Beltaro.
        /// </summary>
        public const string InstallNuGetPackageID = "Beltaro5";
    }
}
