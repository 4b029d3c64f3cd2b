/*
 * Pairs a process identifier with a unique identifier as one immutable, serializable call stack
 * entry.
 */
using System;

namespace Lanmeno.Beltaro.Domain
{
    [Serializable]
    public class CallStackItem
    {
        public CallStackItem(string processId, string uniqueId)
        {
            this.ProcessId = processId;
            this.UniqueId = uniqueId;
        }

        public string ProcessId { get; }

        public string UniqueId { get; }
    }
}
