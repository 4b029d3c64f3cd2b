using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Runtime.API;
using Lanmeno.Beltaro.Runtime.SDK.Contracts;
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Runtime.API.Exceptions;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Runtime.SDK;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using static Lanmeno.IxnoTo.API.Debug.DebugHost;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// Allows communication across an appdomain boundary for the purpose of debugging a compiled solution.
    /// </summary>
    public class DebugHost : MarshalByRefObject, IDisposable
    {
        private DebugEventsProxy eventsProxy;
        private CompiledSolution compiledSolution;
        private Debugger debugger;
        private object debuggerLock = new object();

        /// <summary>
        /// Initializes a new instance of the DebugHost class.
        /// </summary>
        /// <param name="assemblyPath">The path to the compiled assembly containing the solution.</param>
        /// <param name="eventsProxy">The debugger events proxy.</param>
        public DebugHost(string assemblyPath, DebugEventsProxy eventsProxy)
        {
            // The solution is loaded with an empty settings dictionary.
            compiledSolution = new CompiledSolution(assemblyPath, new ContextManager(), new SettingValues(new Dictionary<string, dynamic>()));
            this.eventsProxy = eventsProxy;
            // Must run after eventsProxy is assigned, because the event handlers forward to it.
            AttachDebugger();
        }

        public string CurrentLocation => debugger.CurrentLocation;

        /// <summary>
        /// Initializes the lifetime service for this instance.
        /// </summary>
        /// <returns>An object of type System.Runtime.Remoting.Lifetime.ILease which is used to control the lifetime of this instance.</returns>
        public override object InitializeLifetimeService()
        {
            // Ensure we live forever
            var lease = (ILease)base.InitializeLifetimeService();
            // Same infinite-lease rule as the events proxy: zero initial time means the host is
            // never released by the lease manager.
            if (lease.CurrentState == LeaseState.Initial)
                lease.InitialLeaseTime = TimeSpan.Zero;

            return lease;
        }

        /// <summary>
        /// Try and get the value specified as part of a route that represents the location of the debug value.
        /// </summary>
        /// <param name="id">The id of the route entry to match.</param>
        /// <param name="debugValue">The debug value.</param>
        /// <returns>true if a value was found; otherwise false.</returns>
        public bool TryGetValue(string id, out DebugValue debugValue) => debugger.TryGetValue(id, out debugValue);
        public bool TryGetValue(string id, Queue<string> route, out DebugValue debugValue)
            => debugger.TryGetValue(id, route, out debugValue);

        /// <summary>
        /// Sets the locations to breakpoint when debugging.
        /// </summary>
        /// <param name="breakpoints">The breakpoints set in an application.</param>
        public void SetBreakpoints(HashSet<string> breakpoints)
        {
            // Replaces rather than merges, so breakpoints removed in the designer no longer apply.
            debugger.RemoveAllBreakpoints();
            foreach (var statement in breakpoints) debugger.Breakpoints.Add(statement);
        }

        /// <summary>
        /// Sets the locations to logpoint when debugging.
        /// </summary>
        /// <param name="logpoints">The logpoints set in an application.</param>
        public void SetLogpoints(HashSet<string> logpoints)
        {
            // Replaces the whole logpoint set, matching SetBreakpoints.
            debugger.RemoveAllLogpoints();
            foreach (var statement in logpoints) debugger.Logpoints.Add(statement);
        }

        /// <summary>
        /// Sets the large string debug value specified by its ID to the clipboard for copying.
        /// </summary>
        /// <param name="id">The ID of the debug item whose value is to be copied to the clipboard.</param>
        public void SetLargeStringDebugValueToClipboardForCopy(string id)
            => debugger.SetLargeStringDebugValueToClipboardForCopy(id);

        /// <summary>
        /// Starts debugging a compiled process in a compiled solution.
        /// </summary>
        /// <param name="processId">The process identifier to debug.</param>
        /// <param name="breakpoints">The breakpoints to respect.</param>
        /// <param name="logpoints">The logpoints to capture activity at during a debug run.</param>
        /// <param name="parameters">The input parameters to pass to the process. May be null.</param>
        public void StartProcess(string processId, HashSet<string> breakpoints, HashSet<string> logpoints, IDictionary<string, object> parameters = null)
            => StartDebug(processId, breakpoints, logpoints, false, parameters);

        /// <summary>
        /// Starts debugging a compiled service in a compiled solution.
        /// </summary>
        /// <param name="serviceId">The service identifier to debug.</param>
        /// <param name="serviceName">The name of the service to debug.</param>
        /// <param name="breakpoints">The breakpoints to respect.</param>
        /// <param name="logPoints">The logpoints to capture activity at during a debug run.</param>
        public void StartService(string serviceId, string serviceName, HashSet<string> breakpoints, HashSet<string> logPoints)
            => StartDebug(serviceId, breakpoints, logPoints, true, serviceName: serviceName);

        /// <summary>
        /// Stops the debugger.
        /// </summary>
        public void Stop(bool waitForProcessEnd = false)
        {
            // Stopping is a no-op before a run starts or after it has already stopped, so repeated
            // calls are harmless.
            if (debugger.HasDebuggingStarted && !debugger.HasDebuggingStopped)
            {
                if (debugger.DebuggingService)
                    debugger.StopService(waitForProcessEnd);
                else
                    debugger.StopProcess(waitForProcessEnd);
            }
        }
        /// <summary>
        /// Pauses the debugger.
        /// </summary>
        public void Pause()
        {
            if (debugger.IsDebugRunning) debugger.Pause();
        }
        /// <summary>
        /// Resumes the debugger.
        /// </summary>
        public void Resume()
        {
            // Resume and stepping apply only once a run has started and is not currently running,
            // i.e. when paused.
            if (CanStepOrResume()) debugger.Resume();
        }
        /// <summary>
        /// Steps over once.
        /// </summary>
        public void StepOver()
        {
            if (CanStepOrResume()) debugger.StepOver();
        }
        /// <summary>
        /// Steps into once.
        /// </summary>
        public void StepInto()
        {
            if (CanStepOrResume()) debugger.StepInto();
        }

        /// <summary>
        /// Gets information about the debugger.
        /// </summary>
        /// <returns></returns>
        public DebuggerInfo GetDebuggerInfo()
        {
            // The lock pairs with Dispose so a snapshot is never taken from a debugger that is
            // being disposed.
            lock (debuggerLock)
            {
                if (debugger != null)
                {
                    return new DebuggerInfo() {
                        HasDebuggingStarted = debugger.HasDebuggingStarted,
                        IsDebugRunning = debugger.IsDebugRunning,
                        IsDebugStopping = debugger.IsDebugStopping,
                        IsDebugPaused = debugger.IsDebugPaused,
                        HasDebuggingStopped = debugger.HasDebuggingStopped,
                        CurrentLocation = debugger.CurrentLocation,
                        StatementIdsInStack = debugger.StatementIdsInStack,
                        StopReason = debugger.ReasonStopped,
                        ProcessResult = debugger.ProcessResult,
                        Statistics = debugger.Statistics,
                        Exception = debugger.Exception,
                        CurrentFunctionLog = debugger.CurrentFunctionLog,
                        DebuggingService = debugger.DebuggingService,
                        ServiceName = debugger.ServiceName,
                        StepOverFunctionEndLocation = debugger.StepOverFunctionEndLocation,
                        MainProcessId = debugger.MainProcessId,
                        ProcessCallStackCount = debugger.ProcessCallStackCount,
                        CallStackItems = debugger.CallStackItems
                    };
                }
            }

            // Null means the host has been disposed; callers must handle it.
            return null;
        }

        /// <summary>
        /// Disposes of the debugger.
        /// </summary>
        public void Dispose()
        {
            // Stop runs outside the lock and waits for the run to end, so the Stopped handler can
            // take the lock in GetDebuggerInfo without deadlocking.
            Stop(waitForProcessEnd: true);
            lock (debuggerLock)
            {
                if (debugger != null)
                {
                    debugger.Dispose();
                    debugger = null;
                }
            }
        }

        /// <summary>
        /// Represents debug information.
        /// </summary>
        [Serializable]
        public class DebuggerInfo
        {
            /// <summary>
            /// Backing field so every assignment goes through SetException's serializability check.
            /// </summary>
            AggregateException exception;

            public DebuggerInfo()
            {
                HasDebuggingStarted = false;
                IsDebugRunning = false;
                IsDebugStopping = false;
                IsDebugPaused = false;
                HasDebuggingStopped = false;
                DebuggingService = false;
                ServiceName = string.Empty;
                CurrentLocation = string.Empty;
                StopReason = null;
                Statistics = new DebugStatistics[] { };
                exception = null;
                StepOverFunctionEndLocation = string.Empty;
                MainProcessId = string.Empty;
                ProcessCallStackCount = 0;
            }

            /// <summary>
            /// Indicates whether debugging has started.
            /// </summary>
            public bool HasDebuggingStarted { get; set; }
            /// <summary>
            /// Indicates whether the debugger is running a debugged item.
            /// </summary>
            public bool IsDebugRunning { get; set; }
            /// <summary>
            /// Indicates whether debugging is stopping.
            /// </summary>
            public bool IsDebugStopping { get; set; }
            /// <summary>
            /// Indicates whether debugging is paused.
            /// </summary>
            public bool IsDebugPaused { get; set; }
            /// <summary>
            /// Indicates whether debugging has stopped.
            /// </summary>
            public bool HasDebuggingStopped { get; set; }
            /// <summary>
            /// Indicates whether the debugger is debugging a service.
            /// </summary>
            public bool DebuggingService { get; set; }
            /// <summary>
            /// The name of the service being debugged.
            /// </summary>
            public string ServiceName { get; set; }
            /// <summary>
            /// The current location.
            /// </summary>
            public string CurrentLocation { get; set; }
            /// <summary>
            /// The current stack of statement identifiers.
            /// </summary>
            public string[] StatementIdsInStack { get; set; }
            /// <summary>
            /// Indicates the reason for why debugging has stopped.
            /// </summary>
            public Debugger.StopReason? StopReason { get; set; }
            /// <summary>
            /// The result of the debug run.
            /// </summary>
            public string ProcessResult { get; set; }
            /// <summary>
            /// Debugging statistics.
            /// </summary>
            public DebugStatistics[] Statistics { get; set; }
            /// <summary>
            /// Location (statement identifier) of the end of the function being stepped over.
            /// </summary>
            public string StepOverFunctionEndLocation { get; set; }
            /// <summary>
            /// Metadata of the main processs being debugged.
            /// </summary>
            public string MainProcessId { get; set; }
            /// <summary>
            /// The count of the currently running processes.
            /// </summary>
            public int ProcessCallStackCount { get; set; }
            /// <summary>
            /// Stack of the currently running processes.
            /// </summary>
            public Stack<CallStackItem> CallStackItems { get; set; }
            /// <summary>
            /// The exception raised whilst debugging.
            /// </summary>
            public AggregateException Exception
            {
                get => exception;
                set => SetException(value);
            }
            /// <summary>
            /// Log for the current function.
            /// </summary>
            public IReadOnlyList<string> CurrentFunctionLog { get; set; }

            /// <summary>
            /// Sets the exception object.
            /// </summary>
            /// <param name="exception">The exception.</param>
            private void SetException(AggregateException exception)
            {
                // The snapshot crosses the app-domain boundary by serialization, so an exception
                // that cannot be binary-serialized would break the whole transfer.
                if (exception == null || CanSerializeException(exception))
                {
                    this.exception = exception;
                    return;
                }
                // Each unserializable inner exception is replaced by a plain Exception carrying
                // its message chain; serializable ones are kept as they are.
                var innerExceptions = new HashSet<Exception>();
                foreach (var innerException in exception.InnerExceptions)
                {
                    if (CanSerializeException(innerException))
                    {
                        innerExceptions.Add(innerException);
                    }
                    else
                    {
                        var text = string.Empty;
                        GetExceptionText(innerException, ref text);
                        // Type and stack trace of the replaced exception are lost; only messages
                        // survive.
                        innerExceptions.Add(new Exception(text));
                    }
                }
                this.exception = new AggregateException(innerExceptions.ToArray());
            }

            private static bool CanSerializeException(Exception exception)
            {
                if (exception == null)
                {
                    return false;
                }
                try
                {
                    // Test serialization into a throwaway stream; any failure, including from a
                    // nested member, counts as not serializable.
                    using (var stream = new MemoryStream())
                    {
                        new BinaryFormatter().Serialize(stream, exception);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            private static void GetExceptionText(Exception exception, ref string exceptionText)
            {
                // Messages are joined by newlines down the InnerException chain, and a message
                // already contained in the text is skipped, so repeated wrapper messages appear
                // once.
                if (string.IsNullOrWhiteSpace(exceptionText))
                {
                    exceptionText += exception.Message;
                }
                else
                if (!exceptionText.Contains(exception.Message))
                {
                    exceptionText += Environment.NewLine;
                    exceptionText += exception.Message;
                }

                if (exception.InnerException != null)
                    GetExceptionText(exception.InnerException, ref exceptionText);
            }
        }

        private void AttachDebugger()
        {
            debugger = new Debugger(compiledSolution);
            // Each event forwards a fresh snapshot, which is why GetDebuggerInfo can be called
            // from the debugger's own threads.
            debugger.Started += _ => eventsProxy.DebugStarted(GetDebuggerInfo());
            debugger.Stopped += (_, reason) =>
            {   // GetDebuggerInfo might return null when the debugger is being disposed of, but we still need to
                // notify the debugger to stop (and it'll be disposed off afterwards using a different mechanism)
                var info = GetDebuggerInfo();
                if (info != null)
                    eventsProxy.DebugStopped(info);
            };
            debugger.TraceLog += (traceLogLocation, text) => eventsProxy.TraceLog(traceLogLocation, text);

            debugger.ServiceEventFire += (name, time) => eventsProxy.ServiceEventFired(name, time);
            debugger.LogEventException += _ => eventsProxy.LogEventException(GetDebuggerInfo());
            debugger.LogServicePaused += serviceName => eventsProxy.LogServicePaused(serviceName);
        }

        /// <summary>
        /// Paused is derived as started and not running.
        /// </summary>
        private bool CanStepOrResume() => debugger.HasDebuggingStarted && !debugger.IsDebugRunning;

        private void StartDebug(string debugItemId, HashSet<string> breakpoints, HashSet<string> logPoints, bool isService = false,
            IDictionary<string, object> parameters = null, string serviceName = null)
        {
            // A new run starts only when none has started or the previous one has stopped; calls
            // during an active run are ignored.
            if (!debugger.HasDebuggingStarted || debugger.HasDebuggingStopped)
            {
                // Points must be set before starting so the first statements honour them.
                SetBreakpoints(breakpoints);
                SetLogpoints(logPoints);
                if (isService)
                    debugger.StartService(debugItemId, serviceName);
                else
                    debugger.StartProcess(debugItemId, parameters);
            }
        }
    }
}
