namespace Lanmeno.Beltaro.Installation.Data
{
    /// <summary>
    /// Interface for encapsulation of information about where Beltaro data is stored.
    /// </summary>
    public interface IDataLocation
    {
        /// <summary>
        /// Gets the path to the current user's Beltaro data.
        /// </summary>
        /// <value>Current user's Beltaro data path.</value>
        string UserDataPath { get; }

        /// <summary>
        /// Gets the path to the machine's Beltaro data.
        /// </summary>
        /// <value>Machine's Beltaro data path.</value>
        string ApplicationDataPath { get; }

        /// <summary>
        /// Gets the path to shared machine's Beltaro data (across all Beltaro application types).
        /// </summary>
        /// <value>Machine's Beltaro data path (shared across all Beltaro application types).</value>
        string SharedApplicationDataPath { get; }
    }
}
