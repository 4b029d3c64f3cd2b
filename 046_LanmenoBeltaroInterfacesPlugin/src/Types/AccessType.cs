using System;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// Whether a property or reference can be read, written or both; ReadWrite is Read | Write.
    /// </summary>
    [Flags]
    public enum AccessType
    {
        Undefined = 0,

        Read = 1,

        Write = 2,

        ReadWrite = Read | Write
    }
}
