/*
 * Removes a directory and everything under it, if it exists.
 */
using System.IO;

namespace Lanmeno.Beltaro.Convert.Common.Helpers {
    public static class DirectoryHelpers {

        public static void Delete(string directory) {
            if (Directory.Exists(directory)) {
                // Any exception is swallowed, so the caller gets no error when deletion fails.
                try {
                    Directory.Delete(directory, true);
                } catch { }
            }
        }

    }
}
