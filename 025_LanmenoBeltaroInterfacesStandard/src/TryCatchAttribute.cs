/*
 * Marker attribute for classes with no constructor arguments or data, so only its presence can be
 * detected.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TryCatchAttribute : Attribute
    {
    }
}
