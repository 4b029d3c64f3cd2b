/*
 * Data contract for one exposed solution setting, sent in RemoteSolution.Settings and returned by
 * UpdateSolutionSettingValues.
 */
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.SolutionHost.Interfaces
{
    /// <summary>
    /// Contains exposed solution settings
    /// </summary>
    [DataContract]
    public class RemoteSetting
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Value and SolutionValue are strings whatever Type names.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string SolutionValue { get; set; }
    }
}
