/*
 * Declares an internal, sealed attribute class with no members beyond a parameterless constructor.
 */
using System;

namespace Microsoft.CodeAnalysis
{
#pragma warning disable CS1591 // XML documentation

    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute() { }
    }


#pragma warning restore CS1591 // XML documentation
}
