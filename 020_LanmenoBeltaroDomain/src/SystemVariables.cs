using System.Collections.Generic;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The Beltaro system variables, as listed by the registered system variable registry.
    /// </summary>
    internal static class SystemVariables
    {
        public static IEnumerable<SystemVariableInfo> All => Resolver.Get<ISystemVariableInfoRegistry>().GetVariables(ResourceIds.System);
    }
}
