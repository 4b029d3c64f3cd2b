/*
 * Decodes a byte list into a string by picking a .NET Encoding from a case-insensitive name. The
 * list is copied to an array before decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanmeno.Beltaro.Runtime.SDK.Extensions
{
    public static class ListByteExtensions
    {
        /// <summary>
        /// Info: https://technet.microsoft.com/en-us/dn283262%28v=vs.110%29.aspx
        /// </summary>
        public static string ToString(this IList<byte> bytes, string encoding)
        {
            if (bytes == null)
            {
                return null;
            }
            // Lowercasing makes "UTF8" and "utf8" match. A null name matches no case and falls
            // through to the throw.
            switch (encoding?.ToLower())
            {
                case "default":
                    return Encoding.Default.GetString(bytes.ToArray());
                case "ascii":
                    return Encoding.ASCII.GetString(bytes.ToArray());
                case "unicode":
                    return Encoding.Unicode.GetString(bytes.ToArray());
                case "utf32":
                    return Encoding.UTF32.GetString(bytes.ToArray());
                case "utf7":
                    return Encoding.UTF7.GetString(bytes.ToArray());
                case "utf8":
                    return Encoding.UTF8.GetString(bytes.ToArray());
            }
            // Any name outside the six cases, such as "utf-8" with a hyphen, ends here instead of
            // falling back to a default.
            throw new NotSupportedException("Cannot determine encoding from specified value [" + (encoding ?? "<NULL>") + "].");
        }
    }
}
