/*
 * Describes a process signature: parameter types keyed by name, plus the result type.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IProcessInfo
    {
        IReadOnlyDictionary<string, Type> ParameterInfo { get; }

        Type ResultType { get; }
    }
}
