/*
 * Manages a separate AppDomain that is created lazily and shadow-copies files from the package
 * install path into a per-instance cache directory. The first call to GetData, SetData, DoCallBack
 * or CreateInstance creates the domain and sets its default thread cultures to invariant. Dispose
 * unloads it, and a later call creates a fresh domain using the same cache path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    public class PluginAppDomainManager : IDisposable
    {
        #region Private members

        protected readonly string cachePath;

        private string appDomainName;

        private AppDomain appDomain;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new plugin app domain manager
        /// </summary>
        /// <param name="cachePath">Local file store used for shadowing package files</param>
        /// <param name="appDomainName">The name of the plugin app domain, used for debugging</param>
        public PluginAppDomainManager(string cachePath = null, string appDomainName = "Plugins")
        {
            // With no path given, a unique directory named PackageCache followed by 32 hex digits
            // is placed under the user app data path, so instances don't share a cache.
            if (string.IsNullOrEmpty(cachePath))
            {
                var packageCachePath = string.Format("PackageCache{0}", Guid.NewGuid().ToString("N"));
                cachePath = Path.Combine(LocalResources.UserAppDataPath, packageCachePath);
            }
            this.cachePath = cachePath;
            this.appDomainName = appDomainName;
        }

        #endregion


        private AppDomain AppDomain
        {
            get
            {
                if (appDomain == null)
                {
                    // Shadow copying makes the domain load copies of package assemblies from the
                    // cache rather than the files in the install path.
                    var appDomainSetup = new AppDomainSetup()
                    {
                        ShadowCopyFiles = "true",
                        CachePath = cachePath,
                        ShadowCopyDirectories = LocalResources.PackageInstallPath
                    };

                    appDomain = AppDomain.CreateDomain(appDomainName, AppDomain.CurrentDomain.Evidence, appDomainSetup);
                    // The callback runs inside the new domain, so only that domain's threads
                    // default to invariant culture.
                    appDomain.DoCallBack(SetCultureInfoToInvariant);
                }

                return appDomain;
            }
        }

        public virtual void Dispose()
        {
            if (appDomain != null)
            {
                AppDomain.Unload(appDomain);
                // Clearing the field makes repeated Dispose calls harmless and lets a later access
                // create a new domain.
                appDomain = null;
            }
        }

        public object GetData(string name)
        {
            return AppDomain.GetData(name);
        }

        public void SetData(string name, object data)
        {
            AppDomain.SetData(name, data);
        }

        public void DoCallBack(CrossAppDomainDelegate callBackDelegate)
        {
            AppDomain.DoCallBack(callBackDelegate);
        }

        /// <summary>
        /// The type is built inside the plugin domain from its own assembly, with the constructor
        /// matched to the arguments; null args selects the parameterless constructor.
        /// </summary>
        public T CreateInstance<T>(params object[] args)
        {
            return (T)AppDomain.CreateInstanceAndUnwrap(
                typeof(T).Assembly.FullName,
                typeof(T).FullName,
                false,
                BindingFlags.Default,
                null,
                (args ?? new object[0]).ToArray(),
                null,
                null);
        }

        private static void SetCultureInfoToInvariant()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
        }
    }
}
