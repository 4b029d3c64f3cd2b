using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote service.
    /// </summary>
    [DataContract]
    public class RemoteService
    {
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Matches the ID of a RemoteFolder in the same project.
        /// </summary>
        [DataMember]
        public string FolderID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Full name of the service's type.
        /// </summary>
        [DataMember]
        public string ServiceType { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public bool IsRunning { get; set; }

        [DataMember]
        public RemoteEvent[] Events { get; set; }

        /// <summary>
        /// Information the running service gives about itself.
        /// </summary>
        [DataMember]
        public string ServiceInfo { get; set; }
    }
}
