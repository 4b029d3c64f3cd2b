/*
 * Lets running code record an error on the context; the property is write-only.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IExecutionContext
    {
        Exception Error { set; }
    }
}
