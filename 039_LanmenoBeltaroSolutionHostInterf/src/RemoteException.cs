using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote exception
    /// </summary>
    [DataContract]
    public class RemoteException
    {
        /// <summary>
        /// Carried as a fault detail by operations marked with this type as a fault contract, as a
        /// string so the client needs no access to the original exception type.
        /// </summary>
        [DataMember]
        public string SerializedException { get; set; }
    }
}
