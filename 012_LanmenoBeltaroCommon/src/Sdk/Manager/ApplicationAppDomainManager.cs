/*
 * Runs application code in its own domain with a generated cache directory, and removes that
 * directory when disposed.
 */
using Lanmeno.Beltaro.Installation;
using System.IO;
using System.Diagnostics;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    public class ApplicationAppDomainManager : PluginAppDomainManager
    {
        public ApplicationAppDomainManager(string appDomainName = "Application") :
            base(appDomainName: appDomainName)
        {
        }

        public override void Dispose()
        {
            base.Dispose();

            // The cache is deleted only after the base has unloaded the domain, and is kept while
            // a debugger is attached.
            if (Directory.Exists(cachePath) && !Debugger.IsAttached) 
            {
                Directory.Delete(cachePath, true);
            }
        }
    }
}
