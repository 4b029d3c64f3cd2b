using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A reference to the code DOM equivalent for solution
    /// </summary>
    internal class CodeDomSolution
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="solution">The Beltaro solution</param>
        public CodeDomSolution(Solution solution)
        {
            // Starts with an empty Projects map; it must be filled before any Run Process
            // generator searches it for target processes.
            BeltaroSolution = solution;
            // Keyed by string; RunProcessGenerator scans the values and never looks them up by
            // key.
            this.Projects = new Dictionary<string, CodeDomProject>();
        }

        /// <summary>
        /// Gets the Beltaro solution
        /// </summary>
        public Solution BeltaroSolution { get; private set; }

        /// <summary>
        /// Gets the collection of references to Beltaro projects
        /// </summary>
        public IDictionary<string, CodeDomProject> Projects { get; private set; }
    }
}
