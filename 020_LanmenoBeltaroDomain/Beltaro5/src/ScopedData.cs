using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The data that can be referenced from a position in the solution: the settings, the
    /// process's input and output and the outputs of the functions before it.
    /// </summary>
    public class ScopedData
    {
        public ScopedData(IEnumerable<IReference> references)
        {
            References = references.ToList();
        }

        public IEnumerable<IReference> References { get; }
    }
}
