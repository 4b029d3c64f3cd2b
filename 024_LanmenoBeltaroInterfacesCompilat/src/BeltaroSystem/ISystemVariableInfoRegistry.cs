/*
 * Returns the system variable metadata available under one resource identifier.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem
{
    public interface ISystemVariableInfoRegistry
    {
        IEnumerable<SystemVariableInfo> GetVariables(string resourceId);
    }
}
