/*
 * Deletes a directory and everything in it if the directory exists, and ignores any failure so
 * that cleanup does not stop the caller.
 */
using System.IO;

namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Helpers
{
    public static class DirectoryHelpers
    {
        public static void Delete(string directory)
        {
            if (Directory.Exists(directory))
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch
                {
                }
            }
        }
    }
} 
