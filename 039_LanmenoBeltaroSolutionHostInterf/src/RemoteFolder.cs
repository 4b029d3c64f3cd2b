/*
 * Data contract for one folder entry, sent to callers inside the Folders array of RemoteProject;
 * RemoteProcess carries a FolderID of the same name.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote folder.
    /// </summary>
    [DataContract]
    public class RemoteFolder
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string FolderID { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
