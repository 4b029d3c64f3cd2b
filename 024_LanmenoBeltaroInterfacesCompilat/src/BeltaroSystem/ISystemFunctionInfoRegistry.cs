/*
 * Looks up system function metadata: the types that carry functions, every function, or those for
 * one type, optionally resolving nullable types.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem
{
    public interface ISystemFunctionInfoRegistry
    {
        IEnumerable<Type> GetSystemFunctionTypes();

        IEnumerable<SystemFunctionInfo> GetAllSystemFunctions();

        IEnumerable<SystemFunctionInfo> GetSystemFunctionsForType(Type type, bool resolveNullable = false);
    }
}
