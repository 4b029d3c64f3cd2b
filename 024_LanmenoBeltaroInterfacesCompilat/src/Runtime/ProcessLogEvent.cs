/*
 * Process log callback; getData defers building the payload until a handler calls it.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public delegate void ProcessLogEvent(ProcessLogType logType, string id, string fullName, Func<object> getData);
}
