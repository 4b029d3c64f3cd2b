/*
 * These are flag enums whose bits can be combined: one holds SSL binding options and one holds
 * client certificate check options, where NoUsage uses bit 16, apart from the low bits.
 */
using System;

namespace Lanmeno.Beltaro.Server.Core.Web.SSLCertificateBinding
{
    [Flags]
    public enum HTTP_SERVICE_CONFIG_SSL_FLAG : uint
    {
        UseDsMapper = 0x00000001,
        NegotiateClientCert = 0x00000002,
        NoRawFilter = 0x00000004
    }

    [Flags]
    public enum HTTP_SERVICE_CONFIG_SSL_CLIENT_CERT_CHECK : uint
    {
        NoCheck = 0x00000001,
        CachedOnly = 0x00000002,
        UseDefaultRevocationFreshnessTime = 0x00000004,
        NoUsage = 0x00010000
    }
}
