using System;
using Lanmeno.Beltaro.Persistence.Database;
using System.Linq;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Runtime.Metrics.Updater
{
    /// <summary>
    /// A singleton to manage updates to an existing metrics location (e.g. a table or an Elasticsearch index).
    /// </summary>
    public class MetricsVersionManager
    {
        private const int versionNumberLength = 3;
        private static MetricsVersionManager instance;
        private Dictionary<int, IMetricsVersionUpdater> versionUpdaters;

        /// <summary>
        /// Gets the singleton <see cref="MetricsVersionManager"/> instance.
        /// </summary>
        public static MetricsVersionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MetricsVersionManager();
                }
                return instance;
            }
        }

        private MetricsVersionManager()
        {
            // Every type in this assembly that implements IMetricsVersionUpdater (matched by
            // interface name only) is created through its parameterless constructor. It is keyed
            // by the version taken from its namespace, so two updaters in the same namespace make
            // ToDictionary throw.
            versionUpdaters = GetType().Assembly.GetTypes()
                                               .Where(t => t.GetInterface(typeof(IMetricsVersionUpdater).Name) != null)
                                               .ToDictionary(t => GetVersionNumber(t.Namespace), t => (IMetricsVersionUpdater)Activator.CreateInstance(t));
        }

        /// <summary>
        /// Gets the version of Beltaro for which the metrics location has been defined, based on the available updaters.
        /// </summary>
        public int ApplicationVersion
        {
            get
            {
                // Max throws on an empty sequence, so having no updaters reports version 0.
                if (!versionUpdaters.Any())
                {
                    return 0;
                }
                return versionUpdaters.Keys.Max();
            }
        }

        /// <summary>
        /// Gets the version updater for the specified version of Beltaro.
        /// </summary>
        /// <param name="version">The version of Beltaro for which to get the updater.</param>
        /// <returns>The <see cref="IMetricsVersionUpdater"/> for the specified version of Beltaro.</returns>
        public IMetricsVersionUpdater GetVersionUpdater(int version)
        {
            // An unknown version throws KeyNotFoundException rather than returning null.
            return versionUpdaters[version];
        }

        /// <summary>
        /// The last three characters of the namespace must be digits. For example, a namespace
        /// ending in "V102" gives 102. A shorter or non-numeric ending throws, which stops
        /// construction.
        /// </summary>
        private static int GetVersionNumber(string nameSpace)
        {
            return int.Parse(nameSpace.Substring(nameSpace.Length - versionNumberLength));
        }
    }

    public interface IMetricsVersionUpdater
    {
        /// <summary>
        /// Performs an update of the metrics location (e.g. a table or an Elasticsearch index) to the latest required structure.
        /// </summary>
        /// <param name="database">The database containing the metrics.</param>
        void Update(IDatabase database);
    }
}
