/*
 * Deletes two-level package folders under a packages root that look like a name/version pair but
 * contain no .nuspec file. Does nothing when the root does not exist.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Convert.Api.Helpers;

static class PackageFolderHelpers
{
    static readonly Regex packageFolderRegex;

    static PackageFolderHelpers()
    {
        packageFolderRegex = new Regex(@"^[\w\-]+(\.[\w\-]+)*[\\/]\d{1,5}(\.\d{1,5}){2,3}(-[\w\-\.]+)?$", RegexOptions.Compiled);
    }

    public static void DeleteCorruptPackageFolders(string packagesFolderPath)
    {
        if (!Directory.Exists(packagesFolderPath)) return;

        // ToArray collects all matches before any folder is deleted.
        foreach (var subFolderPath in Directory.EnumerateDirectories(packagesFolderPath)
                                        .SelectMany(Directory.EnumerateDirectories)
                                        .Where(subFolderPath =>
                                        {
                                            var relativeSubFolderPath = Path.GetRelativePath(packagesFolderPath, subFolderPath);
                                            return packageFolderRegex.IsMatch(relativeSubFolderPath) /* package folder */
                                                   && !Directory.EnumerateFiles(subFolderPath, "*.nuspec").Any() /* no nuspec */;
                                        })
                                        .ToArray())
        {
            Directory.Delete(subFolderPath, true);
        }
    }
}
