using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Persistence.Updater
{
    /// <summary>
    /// Singleton that manages version upgrades on existing MLX persistence layers.
    /// </summary>
    internal class VersionManager
    {
        const int versionNumberLength = 3;

        static VersionManager instance;
        /// <summary>
        /// Gets the singleton instance of the version manager.
        /// </summary>
        public static VersionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VersionManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        VersionManager()
        {
            // Updaters are found by scanning this assembly for types implementing either updater
            // interface, keyed by the version at the end of their namespace. Two types sharing a
            // version, or one type implementing both interfaces, make ToDictionary throw.
            var types = GetType().Assembly.GetTypes();
            versionUpdaters = types.Where(t => t.GetInterface(typeof(IVersionUpdater).Name) != null)
                        .Concat(types.Where(t => t.GetInterface(typeof(IAsyncVersionUpdater).Name) != null))
                        .ToDictionary(t => GetVersionNumber(t.Namespace), t => Activator.CreateInstance(t));
        }

        Dictionary<int, object> versionUpdaters;
        /// <summary>
        /// Gets the minimum application version supported by the db.
        /// </summary>
        public int ApplicationVersion
        {
            // Highest version that has an updater; throws if no updater type was found.
            get { return versionUpdaters.Keys.Max(); }
        }

        /// <summary>
        /// Invokes the updater for a specific version number.
        /// </summary>
        public async Task UpdateAsync(IBeltaroFile beltaroFile, int version, IApplicationContext context, IProgress<string> progress)
        {
            (versionUpdaters[version] as IVersionUpdater)?.Update(beltaroFile, context);
            if (versionUpdaters[version] is IAsyncVersionUpdater asyncVersionUpdater)
                await asyncVersionUpdater.Update(beltaroFile, context, progress);
        }

        /// <summary>
        /// Extract the version number from the namespace.
        /// </summary>
        static int GetVersionNumber(string nameSpace)
        {
            // Takes the last three characters of the namespace, so a namespace ending in "105"
            // yields 105. Non-digits there throw FormatException.
            return int.Parse(nameSpace.Substring(nameSpace.Length - versionNumberLength));
        }
    }
}
