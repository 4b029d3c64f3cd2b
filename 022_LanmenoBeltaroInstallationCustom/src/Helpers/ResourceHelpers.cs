/*
 * Copies a resource embedded in the executing assembly to a file, creating the file or overwriting
 * it.
 */
using System.IO;
using System.Reflection;

namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Helpers
{
    public static class ResourceHelpers
    {
        public static void ExtractResource(string resourceName, string destinationFilePath)
        {
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (var fileStream = File.Create(destinationFilePath))
            {
                // The resource name must match exactly, including its namespace prefix.
                resourceStream.CopyTo(fileStream);
            }
        }
    }
} 
