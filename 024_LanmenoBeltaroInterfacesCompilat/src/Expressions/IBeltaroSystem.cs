/*
 * Supplies the prefixes and resource names that expressions use to address resources and system
 * members.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IBeltaroSystem
    {
        string ResourcePrefix { get; }

        string SystemMemberAccessPrefix { get; }

        IReadOnlySet<string> ResourceNames { get; }

        string SystemResourceName { get; }
    }
}
