/*
 * Raises the process-wide ServicePointManager connection limit to 64 and adds TLS 1.2 to the
 * enabled protocols while an instance lives. Dispose restores both values captured at
 * construction.
 */
using System;
using System.Net;

namespace Lanmeno.Beltaro.Packages.API
{
    internal class ServicePointManagerWrapper : IDisposable
    {
        private readonly int originalConnectionLimit;
        private readonly SecurityProtocolType originalSecurityProtocol;

        public ServicePointManagerWrapper()
        {
            originalConnectionLimit = ServicePointManager.DefaultConnectionLimit;
            originalSecurityProtocol = ServicePointManager.SecurityProtocol;

            ServicePointManager.DefaultConnectionLimit = 64;
            // TLS 1.2 is OR-ed in, so protocols that were already enabled stay enabled.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
        }

        public void Dispose()
        {
            ServicePointManager.DefaultConnectionLimit = originalConnectionLimit;
            ServicePointManager.SecurityProtocol = originalSecurityProtocol;
        }
    }
}
