/*
 * Process collection whose namespace name is static, so one GUID-based namespace is shared by
 * every Processes instance.
 */
using System;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Processes : CodeItemCollection<Process>
    {
        public static readonly string NamespaceName = SyntaxHelpers.CreateValidIdentifier($"Processes_{Guid.NewGuid():N}");
    }
}
