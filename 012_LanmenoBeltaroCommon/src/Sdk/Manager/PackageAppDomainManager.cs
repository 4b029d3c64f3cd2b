using System;
using System.Diagnostics;
using System.IO;

using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    /// <summary>
    /// A class that manages creating a app domain for custom packages.
    /// </summary>
    public class PackageAppDomainManager : IDisposable
    {
        private string cachePath;
        private AppDomain appDomain;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAppDomainManager" /> class.
        /// </summary>
        public PackageAppDomainManager()
        {
            // A fresh GUID per instance gives each manager its own shadow-copy cache folder, so
            // several instances never share or delete each other's copies.
            string dirName = string.Format("PackageCache{0}", Guid.NewGuid().ToString("N"));
            cachePath = Path.Combine(LocalResources.UserAppDataPath, dirName);
        }

        /// <summary>
        /// Disposes the class.
        /// </summary>
        public void Dispose()
        {
            // The domain is unloaded first so the shadow-copied assemblies are released before
            // their folder is deleted.
            if (appDomain != null) AppDomain.Unload(appDomain);
            // The cache folder is left in place while a debugger is attached.
            if (Directory.Exists(cachePath) && !Debugger.IsAttached) Directory.Delete(cachePath, true);
        }

        /// <summary>
        /// Gets the app domain.
        /// </summary>
        public AppDomain AppDomain
        {
            get
            {
                if (appDomain == null)
                {
                    AppDomainSetup setup = new AppDomainSetup()
                    {
                        ShadowCopyFiles = "true",
                        CachePath = cachePath,
                        ShadowCopyDirectories = LocalResources.PackageInstallPath
                    };
                    // The domain is created lazily on first access and reused afterwards; package
                    // assemblies are shadow-copied into the private cache so the install folder is
                    // not locked.
                    appDomain = AppDomain.CreateDomain("Plugins", AppDomain.CurrentDomain.Evidence, setup);
                }
                return appDomain;
            }
        }

        /// <summary>
        /// Creates a package in the app domain.
        /// </summary>
        public T CreateInstance<T>()
        {
            string typeName = typeof(T).FullName;
            string assemblyName = typeof(T).Assembly.FullName;
            // The type must be creatable in the other domain and cross the boundary, for example
            // by deriving from MarshalByRefObject; otherwise Unwrap fails or returns a copy.
            return (T)AppDomain.CreateInstance(assemblyName, typeName).Unwrap();
        }
    }
}
