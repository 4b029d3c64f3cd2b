using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Compiler;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Represents a TryCatch function.
    /// </summary>
    internal class TryCatchFunction : Function
    {
        /// <summary>
        /// Constructs the Try Catch function.
        /// </summary>
        /// <param name="domainFunction">The domain function.</param>
        /// <param name="process">The process to which the function belongs.</param>
        public TryCatchFunction(Lanmeno.Beltaro.Domain.Function domainFunction, Process process) : base(domainFunction, process)
        {
        }
        /// <summary>
        /// The try-catch step contributes no code text, parameter declarations or assembly
        /// references of its own.
        /// </summary>
        protected override (string, IEnumerable<ParameterDeclaration>, IEnumerable<Assembly>) Emit()
        {
            // Empty values are returned instead of null for all three parts of the tuple.
            return (string.Empty, Enumerable.Empty<ParameterDeclaration>(), Enumerable.Empty<Assembly>());
        }
    }
}
