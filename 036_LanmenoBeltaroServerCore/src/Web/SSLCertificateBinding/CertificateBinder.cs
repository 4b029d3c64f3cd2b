/*
 * Creates, deletes and checks the bindings that tie a certificate thumbprint from the "My" store
 * to an IP address and port, through HttpConfigSslEntry and HttpApi. Endpoints are compared as
 * parsed IPEndPoint values.
 */
using System;
using System.Linq;
using System.Net;
using Lanmeno.Beltaro.Common.SDK.Logging;

namespace Lanmeno.Beltaro.Server.Core.Web.SSLCertificateBinding
{
    internal class CertificateBinder
    {
        private const string MyStoreName = "My";

        internal static void BindCertificateToAddressPort(string address, int port, string thumbPrint)
        {
            // The address must be an IP literal, because IPAddress.Parse throws on a host name.
            var endPoint = new IPEndPoint(IPAddress.Parse(address), port);
            // Client certificates are not checked, and both revocation times are left at zero.
            var verificationType = HTTP_SERVICE_CONFIG_SSL_CLIENT_CERT_CHECK.NoCheck;
            var revocationFreshnessTime = TimeSpan.Zero;
            var urlRetrievalTimeOut = TimeSpan.Zero;

            var appId = new Guid();

            var httpSslEntry = new HttpConfigSslEntry(endPoint,
                thumbPrint, appId, MyStoreName,
                verificationType, revocationFreshnessTime, urlRetrievalTimeOut,
                null, null, (HTTP_SERVICE_CONFIG_SSL_FLAG)0);

            // A failed create is logged and not rethrown, so startup carries on.
            // CertificateIsBound can tell whether the binding exists.
            try
            {
                httpSslEntry.Create();
            }
            catch (Exception ex)
            {
                LogManager.Instance.GetCurrentClassLogger().Log(ex);
            }
        }

        internal static void DeleteCertificateBinding(string address, int port)
        {
            // Only the first binding on the endpoint is deleted. An endpoint without a binding is
            // left as it is.
            var endPointCert = HttpApi.GetHttpSslConfig()
                .FirstOrDefault(x => x.EndPoint.Equals(new IPEndPoint(IPAddress.Parse(address), port)));

            if (endPointCert != null)
            {
                endPointCert.Delete();
            }

        }

        internal static bool CertificateIsBound(string address, int port, string thumbPrint)
        {
            var endPointCert = HttpApi.GetHttpSslConfig();
            // The hex thumbprint is turned into bytes so it can be compared with each binding's
            // stored hash.
            var thumbprintBytes = HttpConfigSslEntry.CertHashFromString(thumbPrint);


            // Both the endpoint and the hash must match, so a different certificate bound to the
            // same endpoint gives false.
            return endPointCert.Any(x => x.EndPoint.Equals(new IPEndPoint(IPAddress.Parse(address), port)) && ByteArraysMatch(x.SslHash, thumbprintBytes));
        }

        private static bool ByteArraysMatch(byte[] array1, byte[] array2)
        {
            // Comparing lengths first keeps array2[i] in range in the element check below.
            if (array1.Length != array2.Length)
            {
                return false;
            }
            else
            {
                return !array1.Where((t, i) => t != array2[i]).Any();
            }
        }
    }
}
