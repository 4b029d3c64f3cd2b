/*
 * Holds the names CodeGenerator passes to the process context template.
 */
using System;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Constants relating to the function tracking process context.
    /// </summary>
    internal static class FunctionTrackingProcessContext
    {
        public const string ExecutingFunctionFullNameName = "ExecutingFunctionFullName";
        public const string WrapName = "Wrap";
        /// <summary>
        /// Static readonly, so one Guid-based name holds for the whole run and CodeFileName always
        /// matches it.
        /// </summary>
        public static readonly string ClassName = string.Format("ProcessContext_{0:N}", Guid.NewGuid()).CreateValidIdentifier();
        public static readonly string CodeFileName = ClassName + ".cs";
    }
}
