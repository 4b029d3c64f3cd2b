/*
 * Data contract for one project's folders, processes and services, carried in
 * RemoteSolution.Projects.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote project.
    /// </summary>
    [DataContract]
    public class RemoteProject
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// No initializer assigns these arrays, so any array left unset by the sender stays null.
        /// </summary>
        [DataMember]
        public RemoteFolder[] Folders { get; set; }

        [DataMember]
        public RemoteProcess[] Processes { get; set; }

        [DataMember]
        public RemoteService[] Services { get; set; }
    }
}
