/*
 * Context for one process execution, identified by an execution ID that child contexts share with
 * their parent. It raises process log events and caches one function context per function ID,
 * forwarding each function's log messages through FunctionLogMessage with this context as sender.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    internal sealed class ProcessContext : IProcessContext
    {
        private readonly Dictionary<string, PluginFunctionContext> functionContextCache;

        public ProcessContext(string executionId, IProcessContext parentContext)
        {
            functionContextCache = new Dictionary<string, PluginFunctionContext>();

            ExecutionId = executionId;
            Parent = parentContext;
        }

        public string ExecutionId { get; }

        public IProcessContext Parent { get; }

        public event EventHandler<ProcessLogOccurredEventArgs> ProcessLogOccurred;

        public event EventHandler<ComponentLogMessageEventArgs> FunctionLogMessage;

        public void Log(ProcessLogType logType, string id, string fullName, Func<object> getData = null)
        {
            ProcessLogOccurred?.Invoke(this, new ProcessLogOccurredEventArgs(logType, id, fullName, getData));
        }

        public IFunctionContext GetFunctionContext(string functionId)
        {
            // Repeated calls with the same ID return the cached instance, so the forwarding
            // handler below is attached only once per function.
            if (functionContextCache.TryGetValue(functionId, out var existing))
                return existing;

            var newContext = new PluginFunctionContext(functionId);
            functionContextCache.Add(functionId, newContext);
            // The sender becomes this process context, not the function context.
            newContext.LogMessage += (_, e) => FunctionLogMessage?.Invoke(this, e);
            return newContext;
        }
    }
}
