using System.IO;
namespace Lanmeno.Beltaro.Server.API.Metrics
{
    /// <summary>
    /// A singleton factory to construct metrics store
    /// </summary>
    public class MetricsStoreFactory
    {
        private static MetricsStoreFactory instance;

        private MetricsStoreFactory() { }
        public static MetricsStoreFactory Instance
        {
            get
            {
                // Built on first access, then reused.
                if (instance == null)
                {
                    instance = new MetricsStoreFactory();
                }

                return instance;
            }
        }

        /// <summary>
        /// Create a new metrics database using the given file path
        /// </summary>
        /// <param name="filePath">The file path of the database</param>
        /// <returns>A new metrics database at the specified file path</returns>
        public MetricsStore Create(string filePath)
        {
            // Each call returns a new store; none is cached here.
            return new MetricsStore(filePath);
        }

        /// <summary>
        /// Create a new metrics database named Metrics.db in the configured metrics folder
        /// </summary>
        /// <returns>A new metrics database in the default location</returns>
        public MetricsStore Create()
        {
            // The metrics folder must exist before a store is opened inside it.
            if (!Directory.Exists(Configuration.MetricsDBPath))
            {
                Directory.CreateDirectory(Configuration.MetricsDBPath);
            }
            // Every parameterless call targets the same Metrics.db file, so callers get separate
            // store objects over one database.
            var filePath = Path.Combine(Configuration.MetricsDBPath, "Metrics.db");
            return Create(filePath);
        }
    }
}
