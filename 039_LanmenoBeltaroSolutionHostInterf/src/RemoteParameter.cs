/*
 * Data contract for one process parameter, used in the input and output parameter arrays of
 * RemoteProcess. A parameter can hold child parameters, so the values form a tree.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains a remote process parameter.
    /// </summary>
    [DataContract]
    public class RemoteParameter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CompiledName { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string CompiledTypeName { get; set; }

        [DataMember]
        public string DefaultValue { get; set; }

        /// <summary>
        /// This array has the parameter's own type, so parameters nest to any depth, and the
        /// serializer walks each level in turn.
        /// </summary>
        [DataMember]
        public RemoteParameter[] Parameters { get; set; }

        [DataMember]
        public bool IsCustom { get; set; }

        [DataMember]
        public bool IsCollection { get; set; }
    }
}
