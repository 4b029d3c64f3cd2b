/*
 * Reads the system functions that Common's FunctionBase defines and hands them out as
 * SystemFunctionInfo records, all of them or only those for one type, each converted through
 * CreateInfo.
 */
using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.BeltaroSystem
{
    /// <summary>
    /// The system functions that expressions may call on values, as Common's system function
    /// classes define them.
    /// </summary>
    public sealed class SystemFunctionInfoRegistry : ISystemFunctionInfoRegistry
    {
        public IEnumerable<Type> GetSystemFunctionTypes() => FunctionBase.AllSystemFunctions.Select(f => f.GetType());

        public IEnumerable<SystemFunctionInfo> GetAllSystemFunctions() => FunctionBase.AllSystemFunctions.Select(CreateInfo);

        /// <summary>
        /// With resolveNullable set, int? is looked up as int; a non-nullable type, or null, is
        /// passed on unchanged.
        /// </summary>
        public IEnumerable<SystemFunctionInfo> GetSystemFunctionsForType(Type type, bool resolveNullable = false) =>
            FunctionBase.GetSystemFunctions(resolveNullable && type != null ? Nullable.GetUnderlyingType(type) ?? type : type).Select(CreateInfo);

        /// <summary>
        /// Copies the function's name, value, description, valid type and output type.
        /// </summary>
        private static SystemFunctionInfo CreateInfo(FunctionBase function) =>
            new(function.Name, function.Value, function.Description, function.ValidType, function.OutputType);
    }
}
