using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API
{
    /// <summary>
    /// Holds process information and its project
    /// </summary>
    internal class ProcessInfo
    {
        /// <summary>
        /// Pairs a process with the project that contains it.
        /// </summary>
        public RemoteProject Project { get; set; }
        public RemoteProcess Process { get; set; }
    }
}
