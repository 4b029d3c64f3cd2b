/*
 * Carries the next-step results of one execution path; the property can be read and replaced.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IExecutionPathResult
    {
        IEnumerable<INextResult> Values { get; set; }
    }
}
