using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A path a function continues on (e.g. the branches of a condition or the body of a loop),
    /// with the functions that run on it.
    /// </summary>
    public class ExecutionPath : FunctionContainer
    {
        public ExecutionPath(string name, string id = null)
            : base(name, id)
        {
        }

        /// <summary>
        /// The key the function's provider gave the path.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The type of the data the path produces, or null.
        /// </summary>
        public ITypeReference Output { get; set; }

        public IterationHint IterationHint { get; set; }
    }
}
