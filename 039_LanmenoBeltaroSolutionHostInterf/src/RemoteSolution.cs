/*
 * Data contract that GetSolution returns, with the solution's file paths, projects, settings,
 * active service IDs, availability state and warnings.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote solution.
    /// </summary>
    [DataContract]
    public class RemoteSolution
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string SettingsFilePath { get; set; }

        /// <summary>
        /// Each project nests its folders, processes and parameter trees, so the whole solution
        /// comes back in one reply.
        /// </summary>
        [DataMember]
        public RemoteProject[] Projects { get; set; }

        [DataMember]
        public string[] ActiveServices { get; set; }

        [DataMember]
        public RemoteSetting[] Settings { get; set; }

        /// <summary>
        /// When unset this is false, the default for a bool field.
        /// </summary>
        [DataMember]
        public bool IsAvailable { get; set; }

        [DataMember]
        public string NotAvailableReason { get; set; }

        [DataMember]
        public string[] Warnings { get; set; }
    }
}
