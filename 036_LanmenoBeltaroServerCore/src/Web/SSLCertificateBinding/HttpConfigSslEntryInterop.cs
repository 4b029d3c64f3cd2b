/*
 * Builds the HTTP_SERVICE_CONFIG_SSL_SET structure passed to Http.sys SSL configuration calls from
 * an endpoint and, optionally, an SSL entry. GetConfigInformation copies the serialized socket
 * address, and the certificate hash when present, into unmanaged memory whose pointers it keeps in
 * the held structure. Dispose frees those buffers, so it should run only after the returned
 * structure is no longer used by native code. When built from an endpoint alone, only the key part
 * is filled and the parameter part keeps its default values.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Lanmeno.Beltaro.Server.Core.Web.SSLCertificateBinding
{
    /// <summary>
    /// Converts data from the <see cref="HttpConfigSslEntry"/> into structures
    /// that can be used to call Http.sys specific configuration calls.
    /// </summary>
    internal class HttpConfigSslEntryInterop : IDisposable
    {
        private readonly HttpConfigSslEntry _entry;
        private HttpApi.HTTP_SERVICE_CONFIG_SSL_SET _interop;
        private readonly IPEndPoint _iPEndPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpConfigSslEntryInterop"/> class.
        /// </summary>
        /// <param name="entry"></param>
        public HttpConfigSslEntryInterop(HttpConfigSslEntry entry)
            : this(entry.EndPoint)
        {
            // The endpoint comes from the entry through the chained constructor; keeping the entry
            // is what enables the parameter block in GetConfigInformation.
            _entry = entry;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpConfigSslEntryInterop"/> class.
        /// </summary>
        /// <param name="iPEndPoint"></param>
        public HttpConfigSslEntryInterop(IPEndPoint iPEndPoint)
        {
            _iPEndPoint = iPEndPoint;
        }

        /// <summary>
        ///  Frees unmanaged memory allocated to <see cref="HttpApi.HTTP_SERVICE_CONFIG_SSL_SET"/>.
        /// </summary>
        public void Dispose()
        {
            // Pointers are freed only when non-zero, so disposing before GetConfigInformation, or
            // with no hash, frees nothing for them.
            if (_interop.KeyDesc.pIpPort != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_interop.KeyDesc.pIpPort);
            }
            if (_interop.ParamDesc.pSslHash != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_interop.ParamDesc.pSslHash);
            }
        }

        /// <summary>
        /// Gets the structure that can be passed to Http.sys specific configuration calls.
        /// </summary>
        /// <returns></returns>
        public HttpApi.HTTP_SERVICE_CONFIG_SSL_SET GetConfigInformation()
        {
            _interop = new HttpApi.HTTP_SERVICE_CONFIG_SSL_SET();

            // HTTP_SERVICE_CONFIG_SSL_KEY
            var socketAddress = _iPEndPoint.Serialize();

            // The buffer is exactly socketAddress.Size bytes, filled byte by byte from the
            // serialized address.
            _interop.KeyDesc.pIpPort = Marshal.AllocHGlobal(socketAddress.Size);
            for (var i = 0; i < socketAddress.Size; i++)
            {
                Marshal.WriteByte(_interop.KeyDesc.pIpPort, i, socketAddress[i]);
            }

            // HTTP_SERVICE_CONFIG_SSL_PARAM
            if (_entry != null)
            {
                _interop.ParamDesc.AppId = _entry.AppId;
                _interop.ParamDesc.DefaultCertCheckMode = _entry.DefaultCertCheckMode;
                _interop.ParamDesc.DefaultFlags = _entry.DefaultFlags;
                // Freshness time becomes whole seconds and the retrieval timeout milliseconds,
                // with fractions truncated: 90.5 seconds gives 90, and a 5-second timeout gives
                // 5000.
                _interop.ParamDesc.DefaultRevocationFreshnessTime = (uint)_entry.DefaultRevocationFreshnessTime.TotalSeconds;
                _interop.ParamDesc.DefaultRevocationUrlRetrievalTimeout = (uint)_entry.DefaultRevocationUrlRetrievalTimeout.TotalMilliseconds;
                _interop.ParamDesc.pDefaultSslCtlIdentifier = _entry.DefaultSslCtlIdentifier;
                _interop.ParamDesc.pDefaultSslCtlStoreName = _entry.DefaultSslCtlStoreName;

                _interop.ParamDesc.pSslCertStoreName = null;

                if (_entry.SslHash != null)
                {
                    _interop.ParamDesc.pSslHash = Marshal.AllocHGlobal(_entry.SslHash.Length);
                    Marshal.Copy(_entry.SslHash, 0, _interop.ParamDesc.pSslHash, _entry.SslHash.Length);
                    // The length is stored with the pointer so native code knows how many hash
                    // bytes it covers.
                    _interop.ParamDesc.SslHashLength = (uint)_entry.SslHash.Length;

                    // The store name stays null unless it is non-empty and differs from "my"
                    // compared case-insensitively, so "MY" also leaves it null.
                    if (!string.IsNullOrEmpty(_entry.SslCertStoreName) && (string.Compare(_entry.SslCertStoreName, "my", true) != 0))
                    {
                        _interop.ParamDesc.pSslCertStoreName = _entry.SslCertStoreName;
                    }
                }
                else
                {
                    // The explicit zero keeps Dispose from freeing anything for the hash.
                    _interop.ParamDesc.pSslHash = IntPtr.Zero;
                    _interop.ParamDesc.SslHashLength = 0;
                }
            }

            return _interop;
        }
    }
}
