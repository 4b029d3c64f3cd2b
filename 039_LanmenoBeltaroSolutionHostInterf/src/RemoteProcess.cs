/*
 * Data contract for one process in a project, listed in RemoteProject.Processes, with its IDs,
 * name, web exposure flag and parameter lists.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote process.
    /// </summary>
    [DataContract]
    public class RemoteProcess
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool ExposeAsWebService { get; set; }

        [DataMember]
        public string FolderID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string WebQualifiedPath { get; set; }

        /// <summary>
        /// Each of these arrays holds RemoteParameter trees, which can nest further through their
        /// Parameters array.
        /// </summary>
        [DataMember]
        public RemoteParameter[] InputParameters { get; set; }

        [DataMember]
        public RemoteParameter[] OutputParameters { get; set; }
    }
}
