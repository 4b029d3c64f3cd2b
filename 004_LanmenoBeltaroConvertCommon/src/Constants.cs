/*
 * Shared read-only values: a package cache folder placed under the system temp path, and a fixed
 * suffix string.
 */
using System.IO;

namespace Lanmeno.Beltaro.Convert.Common {
    public static class Constants {
        public static readonly string PackageCacheBaseDirectory = Path.Combine(Path.GetTempPath(), "Beltaro 6 Converter");
        public static readonly string Beltaro5LoaderWarningLoggingSuffix = "_Beltaro5LoaderWarning";
    }
}
