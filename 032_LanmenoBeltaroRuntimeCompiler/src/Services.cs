/*
 * Service collection with its own GUID-based namespace for each instance.
 */
using System;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Services : CodeItemCollection<Service>
    {
        public string NamespaceName { get; } = $"Services_{Guid.NewGuid():N}";
    }
}
