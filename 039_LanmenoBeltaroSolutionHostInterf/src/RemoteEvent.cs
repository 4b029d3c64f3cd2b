using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote service event.
    /// </summary>
    [DataContract]
    public class RemoteEvent
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The process the event runs.
        /// </summary>
        [DataMember]
        public RemoteProcess Process { get; set; }
    }
}
