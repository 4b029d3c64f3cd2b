/*
 * Exposes reference property ids as a sequence of strings.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions
{
    public interface IReferencePropertyCodeGenerator
    {
        IEnumerable<string> ReferencePropertyIds { get; }
    }
}
