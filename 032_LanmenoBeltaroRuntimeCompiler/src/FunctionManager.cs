/*
 * Picks the compiler-side function class for a domain function from its component type, then
 * attaches that function's execution paths, each built by ExecutionPath.Create, which calls back
 * here for nested functions.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using System.Reflection;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Creates functions.
    /// </summary>
    internal static class FunctionManager
    {
        #region Factory methods

        public static Function Create(Domain.Function domainFunction, Process process)
        {
            var functionType = domainFunction.GetComponentType();

            Function function;

            // Checked in order: a component type implementing both ITryCatchFunction and
            // IRunProcessFunction becomes a TryCatchFunction, and a type implementing neither
            // falls to DefaultFunction.
            if (typeof(ITryCatchFunction).IsAssignableFrom(functionType))
                function = new TryCatchFunction(domainFunction, process);
            else if (typeof(IRunProcessFunction).IsAssignableFrom(functionType))
                function = new RunProcessFunction(domainFunction, process);
            else
                function = new DefaultFunction(domainFunction, process);

            foreach (var domainExecutionPath in domainFunction.ExecutionPaths)
            {
                function.ExecutionPaths.Add(ExecutionPath.Create(domainExecutionPath, process));
            }

            return function;
        }

        #endregion
    }
}
