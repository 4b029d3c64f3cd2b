using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Exposes names of directories and files used for the persisted solution format.
    /// </summary>
    internal static class Names
    {
        public const string Solution = "solution";
        public const string Folder = "folder";
        public const string Function = "function";
        public const string Service = "service";
        public const string Event = "event";
        public const string ServiceFunction = "service-function";
        public const string CustomType = "type";
        public const string Types = "types";
        public const string Properties = "properties";
        public const string Settings = "settings";
        public const string TestProject = "test-project";

        /// <summary>
        /// Entries include the leading dot because they are compared against FileInfo.Extension,
        /// which always has one; keep this list in step with the name constants above.
        /// </summary>
        private static readonly string[] allBeltaroExtensions = new[] { ".solution", ".folder", ".function", ".service", ".event", ".service-function", ".type", ".types", ".properties", ".settings", ".test-project" };

        /// <summary>
        /// Creates the path for an item or items using a given folder, name, and extension (i.e. postfix without dot).
        /// </summary>
        /// <param name="folder">The folder of the item.</param>
        /// <param name="name">The name of the item.</param>
        /// <param name="postfix">The extension of the item.</param>
        /// <returns>The path of the item.</returns>
        public static string CreatePath(string folder, string name, string postfix)
        {
            return Path.Combine(folder, $"{name}.{postfix}");
        }

        /// <summary>
        /// Gets the path for an <see cref="DomainItem"/>'s property settings.
        /// </summary>
        /// <param name="folder">The containing folder within the solution.</param>
        /// <param name="item">The <see cref="DomainItem"/> for which to get the path.</param>
        /// <returns>The path of the property settings.</returns>
        public static string GetPropertiesPath(string folder, DomainItem item)
        {
            // Same result as CreatePath(folder, item.Name, Properties).
            return Path.Combine(folder, item.Name + ".properties");
        }

        /// <summary>
        /// Gets the path for the settings file for a solution.
        /// </summary>
        /// <param name="solutionFolder">The solution folder.</param>
        /// <returns>The path of the settings file.</returns>
        public static string GetSettingsFileName(string solutionFolder)
        {
            return CreatePath(solutionFolder, "App", Settings);
        }

        /// <summary>
        /// Gets the postfix (i.e. extension without dot) of a <see cref="DomainItem"/>.
        /// </summary>
        /// <param name="item">The <see cref="DomainItem"/> for which to get the postfix.</param>
        /// <returns>The postfix common to items of this type.</returns>
        /// <exception cref="System.Exception">Thrown when unrecognised type passed.</exception>
        public static string GetPostfix(DomainItem item)
        {
            // Order matters when one type derives from another, because the first matching arm
            // wins. Process shares the function extension.
            return item switch
            {
                Function _ => Function,
                TestProject _ => TestProject,
                Folder _ => Folder,
                Service _ => Service,
                Process _ => Function,
                CustomType _ => CustomType,
                ServiceEvent _ => Event,
                ServiceFunction _ => ServiceFunction,
                _ => throw new System.Exception($"Type {item.GetType().FullName} not supported."),
            };
        }

        /// <summary>
        /// Gets the postfix (i.e. extension without dot) of a file from its path.
        /// </summary>
        /// <param name="path">The path for which to get the postfix.</param>
        /// <returns>The postfix of the file at the given path.</returns>
        public static string GetPostfix(string path)
        {
            // If there is no dot, LastIndexOf returns -1, so startIndex is 0 and the whole path is
            // returned. A dot in a folder name with an extensionless file gives text after that
            // dot.
            var startIndex = path.LastIndexOf('.') + 1;
            return path[startIndex..];
        }

        /// <summary>
        /// Determines whether the given extension is used for a Beltaro related file.
        /// </summary>
        /// <param name="extension">The extension to check e.g. .function</param>
        /// <returns>Whether the given extension is a Beltaro related file.</returns>
        public static bool IsBeltaroExtension(string extension)
        {
            // The comparison is ordinal and case-sensitive, so ".Function" is not recognised.
            return allBeltaroExtensions.Contains(extension);
        }

        /// <summary>
        /// Creates a unique name of an item within a BELTARO solution by incrementing a
        /// number appended to the name until it is unique within the solution.
        /// </summary>
        /// <param name="item">The item for which to create a name.</param>
        /// <param name="isNotUnique">Function to determine whether a name is not unique among the
        /// collection of existing items within the solution.</param>
        /// <returns>The name of the item which is unique within the solution.</returns>
        public static string CreateUniqueName(DomainItem item, System.Func<string, bool> isNotUnique)
        {
            // The first duplicate becomes "Name (2).ext" because number is pre-incremented from 1;
            // there is never a "(1)".
            var number = 1;
            var postfix = GetPostfix(item);
            var fileName = $"{item.Name}.{postfix}";
            // The predicate gets the full file name including the extension, not the bare item
            // name.
            while (isNotUnique(fileName))
            {
                fileName = $"{item.Name} ({++number}).{postfix}";
            }
            return fileName;
        }
    }
}
