using Lanmeno.Beltaro.Common.SDK.System.Variables;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.BeltaroSystem
{
    /// <summary>
    /// The system variables of a resource (e.g. "$.System"), as Common's system variable classes
    /// define them: those whose qualified name starts with the resource's id, named by the rest.
    /// </summary>
    public sealed class SystemVariableInfoRegistry : ISystemVariableInfoRegistry
    {
        public IEnumerable<SystemVariableInfo> GetVariables(string resourceId) =>
            VariableBase.AllVariables()
                .Where(v => v.QualifiedName.StartsWith(resourceId + ".", StringComparison.Ordinal))
                .Select(v => new SystemVariableInfo(v.QualifiedName.Substring(resourceId.Length + 1), v.ReturnType, v.QualifiedName, null));
    }
}
