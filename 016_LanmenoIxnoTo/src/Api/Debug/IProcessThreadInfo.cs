/*
 * Extends IThreadInfo for a debugged process thread with its ids, finish flag, value lookup,
 * function ids, pause reason, statistics and call stack.
 */
using System.Collections.Generic;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.Api.Debug
{
    public interface IProcessThreadInfo : IThreadInfo
    {
        int Id { get; }

        string MainProcessId { get; }

        bool DidFinish { get; }

        bool ContainsValue(string id);

        /// <summary>
        /// Try pattern: the bool reports success and the found value comes back through debugValue.
        /// </summary>
        bool TryGetValue(string id, IEnumerable<string> path, out DebugValue debugValue);

        string CurrentFunctionId { get; }

        IEnumerable<string> ActiveFunctionIds { get; }

        ProcessPauseReason? PauseReason { get; }

        IEnumerable<DebugStatistics> Statistics { get; }

        string StepOverFunctionEndLocation { get; }

        IEnumerable<CallStackItem> CallStackItems { get; }
    }
}
