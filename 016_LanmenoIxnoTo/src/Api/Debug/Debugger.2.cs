/*
 * Runs one process or one service from a compiled solution on a long-running task, under debugger
 * control. Process contexts created by the context manager report log events to the main-task or
 * secondary-task handlers. Those handlers keep a stack of process call contexts, per-statement
 * statistics and the current statement. A stop blocks the executing thread on processBlock until
 * Resume, StepOver or StepInto sets it again. StopProcess and StopService cancel the shared token,
 * and the handlers then throw on their next event so the run unwinds. Started, Stopped, trace and
 * service notifications are queued on a DebugEventScheduler rather than raised on the executing
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Json;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Interfaces.Async;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.Sdk;
using IProcessContext = Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IProcessContext;
using IServiceContext = Lanmeno.Beltaro.Interfaces.Compilation.Runtime.IServiceContext;

namespace Lanmeno.IxnoTo.Api.Debug
{
    public sealed class Debugger : IDisposable
    {
        /// <summary>
        /// Passed to Stopped and kept in ReasonStopped; Continue resets ReasonStopped to null.
        /// </summary>
        public enum StopReason
        {
            BreakpointReached,
            Exception,
            StoppedByUser,
            ProcessExited,
            Unknown, // The task that executed the process hasn't signalled what state it is in
            /// <summary>
            /// Chosen when the compiled solution's StartService threw, detected through
            /// serviceStartFailed once the task has faulted.
            /// </summary>
            ServiceStartFailed,
            /// <summary>
            /// Used when a pending step reaches the end of a function or of a process after a
            /// statement has ended.
            /// </summary>
            StopAtEndOfLastFunction
        }

        /// <summary>
        /// Indented, with enums written as strings; built once in the static constructor and used
        /// only to serialize ProcessResult.
        /// </summary>
        private static readonly JsonSerializerOptions jsonSerializerOptions;

        /// <summary>
        /// Loggers of logpoint statements are bound to this target, and its output goes to TraceLog
        /// under traceLogLocation.
        /// </summary>
        const string FunctionTraceLogTargetName = "debugFunctionTraceLog";
        /// <summary>
        /// The plugin logger of the debugged service is bound here; its output goes to TraceLog
        /// with the service id as location.
        /// </summary>
        const string ServiceTraceLogTargetName = "debugServiceTraceLog";

        /// <summary>
        /// Collects log lines of the statement that is executing; the list is cleared at each new
        /// statement.
        /// </summary>
        const string CurrentFunctionLogTargetName = "debugCurrentFunctionLog";

        /// <summary>
        /// Passes only the message text, with no timestamp or level.
        /// </summary>
        const string LogLayout = "${message}";

        /// <summary>
        /// Starts signalled so the executing thread runs freely; StopAndWaitForResume resets it and
        /// blocks on it, and Continue sets it.
        /// </summary>
        readonly ManualResetEvent processBlock = new ManualResetEvent(true);
        readonly ICompiledSolution compiledSolution;
        /// <summary>
        /// One entry per nested process of the main task, pushed on ProcessStarted and popped on
        /// ProcessEnded; the top entry is the current context.
        /// </summary>
        readonly Stack<ProcessCallContext> processCallStack = new Stack<ProcessCallContext>();
        readonly ContextManager contextManager;
        /// <summary>
        /// Statement ids that have begun and not yet ended; StatementIdsInStack returns them
        /// innermost first.
        /// </summary>
        readonly Stack<string> statementIdCallStack = new Stack<string>();
        /// <summary>
        /// Captured by Continue; stepping out compares it with each call context's current
        /// function.
        /// </summary>
        string resumeLocation = "";
        /// <summary>
        /// Keeps each statement's plugin logger from being bound to the current-function target
        /// twice; Initialize does not clear it, so bindings outlive a run.
        /// </summary>
        readonly HashSet<string> functionsBoundToCurrentFunctionLogTarget = new HashSet<string>();
        readonly List<string> currentFunctionLog = new List<string>();
        string serviceName = string.Empty;

        /// <summary>
        /// Mirrors processCallStack with display items, pushed and popped together with it.
        /// </summary>
        readonly Stack<CallStackItem> callStackItems = new Stack<CallStackItem>();

        /// <summary>
        /// The breakpoints are flagged by the function id
        /// </summary>
        public ConcurrentBag<string> Breakpoints { get; private set; }

        /// <summary>
        /// Adding or removing ids binds or unbinds the matching plugin logger through
        /// Logpoints_CollectionChanged.
        /// </summary>
        public ConcurrentObservableBag<string> Logpoints { get; private set; }

        /// <summary>
        /// Null while running; set by OnStop and cleared by Continue and Initialize.
        /// </summary>
        public StopReason? ReasonStopped { get; private set; }

        /// <summary>
        /// JSON of the process result when OnStop finds it displayable; Initialize sets it back to
        /// null for each run.
        /// </summary>
        public string ProcessResult { get; private set; }

        /// <summary>
        /// Set by an ExceptionOccurred event or a failed service start; cleared by Initialize.
        /// </summary>
        public AggregateException Exception { get; private set; }

        /// <summary>
        /// Exposes the live list, which the logging callback fills while a statement runs.
        /// </summary>
        public IReadOnlyList<string> CurrentFunctionLog { get { return currentFunctionLog; } }

        public delegate void StartedDelegate(Debugger debugger);
        public event StartedDelegate Started;

        /// <summary>
        /// Stays true after a run has finished, because debugTask is never reset to null.
        /// </summary>
        public bool HasDebuggingStarted { get { return debugTask != null; } }

        public bool IsDebugRunning { get { return HasDebuggingStarted && !HasDebuggingStopped  && !IsDebugPaused; } }

        /// <summary>
        /// Set by StopProcess or StopService and cleared when OnStop reports the resulting stop.
        /// </summary>
        public bool IsDebugStopping { get; private set; }

        public bool IsDebugPaused { get; private set; }

        public bool HasDebuggingStopped { get { return HasDebuggingStarted && DebugTaskCompleted(); } }

        /// <summary>
        /// Keyed by statement id; the main and secondary handlers can update it from different
        /// tasks.
        /// </summary>
        readonly ConcurrentDictionary<string, DebugStatistics> debugStatistics =
            new ConcurrentDictionary<string, DebugStatistics>();

        public DebugStatistics[] Statistics { get { return debugStatistics.Values.ToArray(); } }

        /// <summary>
        /// The getter returns an empty string before any call context exists; the setter writes
        /// into the current context and needs one to exist.
        /// </summary>
        public string CurrentLocation { get { return CurrentContext?.CurrentFunctionId ?? string.Empty; } private set { CurrentContext.CurrentFunctionId = value; } }

        public string[] StatementIdsInStack { get { return statementIdCallStack.ToArray(); } }

        /// <summary>
        /// True from StartService until OnTaskCompleted clears serviceToDebugId.
        /// </summary>
        public bool DebuggingService { get { return serviceToDebugId != null; } }

        public string ServiceName { get { return serviceName; } }

        public delegate void StoppedDelegate(Debugger debugger, StopReason reason);
        public event StoppedDelegate Stopped;

        /// <summary>
        /// Id of the statement that ended most recently.
        /// </summary>
        public string StepOverFunctionEndLocation { get; private set; }

        public string MainProcessId { get; private set; }

        /// <summary>
        /// Id of the last logpoint statement reached; while it is empty, function trace output is
        /// dropped. It is not reset between runs.
        /// </summary>
        string traceLogLocation = string.Empty;

        public int ProcessCallStackCount { get { return processCallStack.Count; } }

        /// <summary>
        /// Returns the live stack, not a snapshot.
        /// </summary>
        public Stack<CallStackItem> CallStackItems => callStackItems;

        public delegate void TraceLogDelegate(string traceLogLocation, string message);
        public event TraceLogDelegate TraceLog;

        public delegate void LogServiceEventFireDelegate(string eventName, DateTime eventFireTime);
        public event LogServiceEventFireDelegate ServiceEventFire;

        public delegate void LogServiceEventRejectedDelegate(string eventName, DateTime eventRejectedTime);
        public event LogServiceEventRejectedDelegate ServiceEventRejected;

        public delegate void LogEventExceptionDelegate(Debugger debugger);
        public event LogEventExceptionDelegate LogEventException;

        public delegate void LogServicePausedDelegate(string serviceName);
        public event LogServicePausedDelegate LogServicePaused;

        /// <summary>
        /// Every subscriber notification goes through this scheduler as a queued action instead of
        /// being invoked directly.
        /// </summary>
        readonly DebugEventScheduler debugEventScheduler;

        public Debugger(ICompiledSolution compiledSolution)
        {
            Breakpoints = new ConcurrentBag<string>();

            Logpoints = new ConcurrentObservableBag<string>();

            Logpoints.CollectionChanged += Logpoints_CollectionChanged;

            this.compiledSolution = compiledSolution;

            contextManager = new ContextManager();
            // Subscribed before any run, so every context created during a run gets its log
            // handler.
            contextManager.ProcessContextCreated += ContextManager_ProcessContextCreated;
            contextManager.ServiceContextCreated += ContextManager_ServiceContextCreated;

            InitializeLogTargets();

            debugEventScheduler = new DebugEventScheduler();
            debugEventScheduler.Start();
        }

        /// <summary>
        /// Initialize the log targets
        /// </summary>
        private void InitializeLogTargets()
        {
            // The location is read once into a local, so the queued action reports the logpoint
            // that was current when the text was logged.
            LogManager.Instance.InitializeLogTarget(FunctionTraceLogTargetName, text =>
            {
                string traceLocation;
                if (TraceLog != null && !string.IsNullOrEmpty((traceLocation = traceLogLocation)))
                {
                    debugEventScheduler.Add(() => TraceLog(traceLocation, text));
                }
            }, LogLayout, false);

            LogManager.Instance.InitializeLogTarget(ServiceTraceLogTargetName, value =>
            {
                // Only act if we are debugging a service. Otherwise when
                // starting up and shutting down events may be fired that
                // are non-deterministic and may lead to crashes as 'debugger'
                // could be null.
                if (DebuggingService && TraceLog != null)
                {
                    // The queued action reads serviceToDebugId when it runs, not when the message
                    // was logged.
                    debugEventScheduler.Add(() => TraceLog(serviceToDebugId, value));
                }
            }, LogLayout, false);

            // Added directly on the logging thread, not through the scheduler.
            LogManager.Instance.InitializeLogTarget(CurrentFunctionLogTargetName, text => currentFunctionLog.Add(text), LogLayout, true);
        }

        static Debugger()
        {
            jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true }.WithStringEnumConverter();
        }

        /// <summary>
        /// The run is stopped and awaited before the log targets are removed and the scheduler is
        /// stopped.
        /// </summary>
        public void Dispose()
        {
            if (DebuggingService)
            {
                StopService(true);
            }
            else
            {
                StopProcess(true);
            }

            var logManager = LogManager.Instance;
            logManager.RemoveLogTarget(FunctionTraceLogTargetName);
            logManager.RemoveLogTarget(ServiceTraceLogTargetName);
            logManager.RemoveLogTarget(CurrentFunctionLogTargetName);

            debugEventScheduler.Stop();
        }

        public void RemoveAllBreakpoints()
        {
            // Replaces the bag instead of emptying it; readers keep whatever instance they already
            // fetched.
            Breakpoints = new ConcurrentBag<string>();
        }

        /// <summary>
        /// Unbinds each logger first, because swapping in a new bag raises no Remove notifications;
        /// the handler must then be attached to the new bag.
        /// </summary>
        public void RemoveAllLogpoints()
        {
            foreach (var item in Logpoints)
            {
                LogManager.Instance.RemoveLoggerBinding($"plugin_{item}", FunctionTraceLogTargetName);
            }
            Logpoints = new ConcurrentObservableBag<string>();
            Logpoints.CollectionChanged += Logpoints_CollectionChanged;
        }

        /// <summary>
        /// Wraps the outcome so that OnTaskCompleted can tell a process run by the task's result
        /// type.
        /// </summary>
        private class ProcessExecution
        {
            public ProcessExecution(ProcessOutcome outcome)
            {
                Outcome = outcome;
            }

            public ProcessOutcome Outcome { get; }
        }

        /// <summary>
        /// Starting again while a run is active cancels that run and waits for it to end before
        /// the new run begins.
        /// </summary>
        public void StartProcess(string processId, IReadOnlyDictionary<string, object> parameters = null)
        {
            // An active run of either kind is stopped and awaited before per-run state is reset.
            if (HasDebuggingStarted)
            {
                if (DebuggingService)
                {
                    StopService(true);
                }
                else
                {
                    StopProcess(true);
                }
            }

            Initialize();

            MainProcessId = processId;

            // Marks unobserved task exceptions as observed; each start adds one more handler.
            TaskScheduler.UnobservedTaskException += (x, y) => y.SetObserved();
            cancellationSource = new CancellationTokenSource();

            // Created with the run's token, so an OperationCanceledException for that token ends
            // the task as Canceled.
            debugTask = new Task<ProcessExecution>(() =>
            {
                OnStart();
                // A null parameter map becomes an empty one; the factory from the context manager
                // wires new contexts to this debugger's handlers.
                var processOutcome = compiledSolution.ExecuteProcess(processId, parameters ?? ImmutableDictionary<string, object>.Empty, contextManager.GetProcessContextFactory());
                return new ProcessExecution(processOutcome);
            }, cancellationSource.Token, TaskCreationOptions.LongRunning);

            // Registered before the task starts and runs whatever the outcome, reporting the final
            // stop.
            continueWithTask = debugTask.ContinueWith(OnTaskCompleted);

            debugTask.Start();
        }

        public void StartService(string serviceId, string serviceName)
        {
            if (HasDebuggingStarted)
            {
                if (DebuggingService)
                {
                    StopService(true);
                }
                else
                {
                    StopProcess(true);
                }
            }

            Initialize();

            // Reset so that a fault of an earlier failed start is not reported again.
            serviceStartFailed = false;
            this.serviceName = serviceName;

            serviceToDebugId = serviceId;

            TaskScheduler.UnobservedTaskException += (x, y) => y.SetObserved();
            cancellationSource = new CancellationTokenSource();
            // Holds the task open after the service has started, until StopService sets it.
            serviceBlock = new ManualResetEvent(false);
            debugTask = new Task(() =>
            {
                // On failure this rethrows, so the task faults with serviceStartFailed set and
                // OnStart is not raised.
                TryStartService();
                OnStart();
                serviceBlock.WaitOne();
                // After StopService releases the block, this throws, so a stopped service ends as
                // Canceled.
                cancellationSource.Token.ThrowIfCancellationRequested();
            }, cancellationSource.Token, TaskCreationOptions.LongRunning);
            // Bound before the task starts, so startup log output already reaches the service
            // trace target.
            LogManager.Instance.BindLogger($"plugin_{serviceToDebugId}", ServiceTraceLogTargetName, LogLevel.Info);
            continueWithTask = debugTask.ContinueWith(OnTaskCompleted);

            debugTask.Start();
        }

        private void ContextManager_ProcessContextCreated(IProcessContext newProcessContext)
        {
            // A root context is the main task only while none is recorded; a child counts as main
            // if its root is the recorded one. For example, a second root created while a run is
            // active gets the secondary handler.
            bool IsMainTask()
            {
                if (newProcessContext.Parent == null)
                {
                    return mainTaskProcessContext == null;
                }

                var context = newProcessContext;
                while (context.Parent != null)
                {
                    context = context.Parent;
                }

                return context == mainTaskProcessContext;
            }

            if (IsMainTask())
            {
                if (mainTaskProcessContext == null)
                {
                    mainTaskProcessContext = newProcessContext;
                }

                newProcessContext.LogEvent += MainTaskProcessContext_LogEvent;
            }
            else
            {
                newProcessContext.LogEvent += SecondaryTaskProcessContext_LogEvent;
            }
        }

        /// <summary>
        /// Handles main-task events and drives pauses, so it runs on the thread that executes the
        /// process.
        /// </summary>
        private void MainTaskProcessContext_LogEvent(ProcessLogType logType, string id, string fullName, Func<object> getData)
        {
            // Throws once a stop has been requested, unwinding the process from inside its own
            // logging call.
            cancellationSource?.Token.ThrowIfCancellationRequested();

            // Stores the getter rather than the value, so the data is read only when inspected.
            if (getData != null && CurrentContext != null)
            {
                CurrentContext.AddOrUpdateDataValue(id, getData);
            }

            // End statistics are recorded before the switch, and start statistics after it, so
            // after any pause at the statement.
            UpdateDebugEndStatistics(logType, id);

            switch (logType)
            {
                case ProcessLogType.ProcessStarted:
                    {
                        processCallStack.Push(new ProcessCallContext(processId: id));
                        callStackItems.Push(new CallStackItem(processId: processCallStack.Peek().ProcessId, callStackId: processCallStack.Peek().UniqueId));
                        // The first context pushed in the run becomes mainContext, which
                        // CurrentContext falls back to when the stack is empty.
                        if (processCallStack.Count == 1)
                        {
                            mainContext = CurrentContext;
                        }
                    }
                    break;
                case ProcessLogType.ProcessEnded:
                    {
                        // The child-process check runs while the ending context is still on top;
                        // the main-process check runs after the pop, when CurrentContext falls
                        // back to mainContext.
                        StopAtEndOfChildProcessIfStepping(id);

                        processCallStack.Pop();
                        StopAtEndOfMainProcessIfStepping(id);
                        callStackItems.Pop();

                        if (BreakInResumeProcess()) // stepping out
                        {
                            allowBreakInOtherProcess = true; // let the debugger break out in the upper level again
                        }

                        // Once the outermost process has ended, the next root context created is
                        // taken as the main task.
                        if (processCallStack.Count == 0)
                        {
                            mainTaskProcessContext = null; // there may be multiple main tasks
                        }
                    }
                    break;
                case ProcessLogType.EnteredFunction:
                    // Saves the current function id, which PopFunction restores on ExitedFunction.
                    CurrentContext.PushFunction();
                    break;
                case ProcessLogType.ExitedFunction:
                    CurrentContext.PopFunction();
                    if (CanStepOverToEndOfExecutionPathOrProcess())
                    {
                        StopAndWaitForResume(reason: StopReason.StopAtEndOfLastFunction);
                    }
                    break;
                case ProcessLogType.Statement:
                    {
                        // Writes the statement id into the current call context.
                        CurrentLocation = id;
                        statementIdCallStack.Push(CurrentLocation);

                        // Only the log of the statement now running is kept.
                        currentFunctionLog.Clear();
                        if (!functionsBoundToCurrentFunctionLogTarget.Contains(CurrentLocation))
                        {
                            LogManager.Instance.BindLogger($"plugin_{CurrentLocation}", CurrentFunctionLogTargetName, LogLevel.Info);
                            functionsBoundToCurrentFunctionLogTarget.Add(CurrentLocation);
                        }

                        // A breakpoint takes precedence over a pending step, so at most one stop
                        // happens per statement.
                        if (Breakpoints.Contains(id))
                        {
                            previousContext = CurrentContext; // store the current context, so that any resume action that takes place from another path will be able to step out of the breakpoint context
                            StopAndWaitForResume(reason: StopReason.BreakpointReached);
                        }
                        else if (breakOnNextCommand)
                        {
                            // Step over stops only in the same call context as the last stop;
                            // Pause and StepInto set allowBreakInOtherProcess so any context can
                            // stop.
                            if (ReferenceEquals(previousContext, CurrentContext) || allowBreakInOtherProcess)
                            {
                                previousContext = CurrentContext;
                                StopAndWaitForResume(reason: StopReason.StoppedByUser);
                            }
                        }

                        // Set after any stop, so this statement's logpoint output is reported
                        // under its own id.
                        if (Logpoints.Contains(id))
                        {
                            traceLogLocation = id;
                        }
                    }
                    break;
                case ProcessLogType.EndStatement:
                    statementIdCallStack.Pop();
                    // Marks that a statement has ended, allowing a pending step to stop at the
                    // next ExitedFunction or ProcessEnded.
                    canStepOverToEndOfFunction = true;
                    StepOverFunctionEndLocation = id;

                    break;
                case ProcessLogType.ExceptionOccurred:
                    // Store exception
                    Exception = new AggregateException(new[] { getData() as Exception });
                    // An exception cancels a pending stop at the end of a function.
                    canStepOverToEndOfFunction = false;

                    if (!DebuggingService)
                    {
                        // if this is a process, the log event is sent when all subSequences have been logged  
                        if (ReferenceEquals(CurrentContext, mainContext))
                        {
                            // Only the main call context stops, so nested processes do not stop
                            // more than once for the same exception.
                            StopAndWaitForResume(reason: StopReason.Exception);
                        }
                    }
                    else
                    {
                        // A service does not pause on an exception; subscribers are notified
                        // instead.
                        OnEventException();
                    }
                    break;
            }

            UpdateDebugStartStatistics(logType, id);
        }

        /// <summary>
        /// Contexts started outside the main task never pause; they only record statistics and warn
        /// when a breakpoint or logpoint is hit.
        /// </summary>
        private void SecondaryTaskProcessContext_LogEvent(ProcessLogType logType, string id, string fullName, Func<object> getData)
        {
            cancellationSource?.Token.ThrowIfCancellationRequested();

            UpdateDebugStartStatistics(logType, id);

            UpdateDebugEndStatistics(logType, id);

            if (logType == ProcessLogType.Statement && TraceLog != null)
            {
                if (Breakpoints.Contains(id))
                {
                    debugEventScheduler.Add(() => TraceLog(id, "Breakpoint won't activate within a process started using a RunTask function."));
                }

                if (Logpoints.Contains(id))
                {
                    debugEventScheduler.Add(() => TraceLog(id, "Logpoint won't activate within a process started using a RunTask function."));
                }
            }
        }

        private void ContextManager_ServiceContextCreated(IServiceContext serviceContext)
        {
            serviceContext.LogEvent += ServiceContext_LogEvent;
        }

        /// <summary>
        /// DateTime.Now is read when the queued action runs, not when the service logged the event.
        /// </summary>
        private void ServiceContext_LogEvent(ServiceLogType logType, string id, params object[] data)
        {
            if (logType == ServiceLogType.EventFired && ServiceEventFire != null)
            {
                debugEventScheduler.Add(() => ServiceEventFire(id, DateTime.Now));
                // Returns so that a single event is reported as fired only, not also checked as
                // rejected.
                return;
            }

            if (logType == ServiceLogType.EventRejected && ServiceEventRejected != null)
            {
                debugEventScheduler.Add(() => ServiceEventRejected(id, DateTime.Now));
            }
        }

        /// <summary>
        /// Only Add and Remove change bindings; any other action, such as Reset, leaves loggers
        /// bound.
        /// </summary>
        private void Logpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        LogManager.Instance.BindLogger($"plugin_{item}", FunctionTraceLogTargetName, LogLevel.Info);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        LogManager.Instance.RemoveLoggerBinding($"plugin_{item}", FunctionTraceLogTargetName);
                    }
                    break;
            }
        }

        /// <summary>
        /// True only when a statement has ended since the last stop, a step is pending, and the
        /// stop is either in the same context or allowed elsewhere.
        /// </summary>
        private bool CanStepOverToEndOfExecutionPathOrProcess()
        {
            return canStepOverToEndOfFunction && breakOnNextCommand && (ReferenceEquals(previousContext, CurrentContext) || allowBreakInOtherProcess);
        }

        private bool BreakInResumeProcess()
        {
            return breakOnNextCommand && IsResumeProcessOutOfScope();
        }

        /// <summary>
        /// With resumeLocation "f7" and contexts whose current functions are "f3" and "f5", this
        /// returns true; with no contexts it returns false.
        /// </summary>
        private bool IsResumeProcessOutOfScope()
        {
            return ProcessCallStackCount > 0 && !processCallStack.Any(c => c.CurrentFunctionId == resumeLocation);
        }

        private void StopAtEndOfMainProcessIfStepping(string id)
        {
            // Requires mainContext to be set, which happens on the run's first ProcessStarted.
            if (CanStepOverToEndOfExecutionPathOrProcess() && mainContext.ProcessId == id)
            {
                StopAndWaitForResume(reason: StopReason.StopAtEndOfLastFunction);
            }
        }

        private void StopAtEndOfChildProcessIfStepping(string id)
        {
            if (CanStepOverToEndOfExecutionPathOrProcess() && mainContext.ProcessId != id)
            {
                StopAndWaitForResume(reason: StopReason.StopAtEndOfLastFunction);
            }
        }

        private void ClearDebugStatistics()
        {
            debugStatistics.Clear();
        }

        private void UpdateDebugStartStatistics(ProcessLogType logType, string location)
        {
            if (logType == ProcessLogType.Statement)
            {
                GetStatisticsForLocation(location).UpdateStartStatistics();
            }
        }

        private void UpdateDebugEndStatistics(ProcessLogType logType, string location)
        {
            // the 'ProcessLogType.EndStatement' is required only for getting count, thus, executing time should be calculated based on 'ProcessLogType.Statement'
            if (logType == ProcessLogType.EndStatement)
            {
                GetStatisticsForLocation(location).UpdateEndStatistics();
            }
        }

        private DebugStatistics GetStatisticsForLocation(string location)
        {
            // Creates an entry the first time a statement id is seen.
            return debugStatistics.GetOrAdd(location, key => new DebugStatistics(key));
        }

        /// <summary>
        /// Runs on the executing thread and blocks it. The step flags are cleared so that each stop
        /// consumes the pending step, and the thread waits only after OnStop has queued Stopped.
        /// </summary>
        private void StopAndWaitForResume(StopReason reason)
        {
            // Reset before the flags change, so a Continue arriving during OnStop is not lost.
            processBlock.Reset();
            IsDebugPaused = true;
            this.breakOnNextCommand = false;
            this.allowBreakInOtherProcess = false;
            this.canStepOverToEndOfFunction = false;
            OnStop(reason);
            processBlock.WaitOne();
            IsDebugPaused = false;
            // After a resume that came from StopProcess or StopService, this throws and unwinds
            // the run.
            cancellationSource?.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Created per service run; null until StartService.
        /// </summary>
        ManualResetEvent serviceBlock;

        private string serviceToDebugId;
        private bool serviceStartFailed;

        /// <summary>
        /// Stops the debug task.
        /// </summary>
        /// <param name="waitForProcessEnd">
        /// If set to <c>true</c>, the method will not return until the process completes -
        /// either normally or because an unhandled exception occurs, as per stopping the process
        /// normally. This parameter defaults to <c>false</c>.
        /// </param>
        public void StopProcess(bool waitForProcessEnd = false)
        {
            // Does nothing before the first run, or once the run has finished.
            if (!HasDebuggingStarted)
            {
                return;
            }

            if (!HasDebuggingStopped)
            {
                // The token is cancelled before Resume wakes the thread, so the thread throws as
                // soon as it continues.
                cancellationSource.Cancel();
                IsDebugStopping = true;
                if (IsDebugPaused)
                {
                    Resume();		// Allow it to continue up until the cancellation is handled.
                }

                if (waitForProcessEnd)
                {
                    // Waits for the continuation, so OnStop has already run when this returns.
                    continueWithTask.Wait(); // wait for task to be cancelled.
                }
            }
        }

        public void StopService(bool waitForServiceEnd = false)
        {
            if (!HasDebuggingStarted)
            {
                return;
            }

            if (!HasDebuggingStopped)
            {
                // The service is stopped in the solution before the task is released.
                compiledSolution.StopService(serviceToDebugId);
                cancellationSource.Cancel();
                IsDebugStopping = true;
                if (IsDebugPaused)
                {
                    Resume();		// Allow it to continue up until the cancellation is handled.
                }

                // Releases the wait in the service task so it can observe the cancellation.
                serviceBlock.Set();

                if (waitForServiceEnd)
                {
                    continueWithTask.Wait(); // wait for task to be cancelled.
                }
            }
        }

        /// <summary>
        /// Context of the last stop; step over stops again only when CurrentContext is the same
        /// instance.
        /// </summary>
        private ProcessCallContext previousContext;

        private bool canStepOverToEndOfFunction;

        private bool breakOnNextCommand;
        private bool allowBreakInOtherProcess;

        /// <summary>
        /// Assigned at each start and never cleared, which is what HasDebuggingStarted relies on.
        /// </summary>
        private Task debugTask;

        private Task continueWithTask;

        /// <summary>
        /// Root IProcessContext of the main task; null between main tasks and after ClearContext.
        /// </summary>
        private IProcessContext mainTaskProcessContext;
        private ProcessCallContext mainContext;

        /// <summary>
        /// Falls back to mainContext when the stack is empty, for example after the main process
        /// has ended; null before the first ProcessStarted.
        /// </summary>
        ProcessCallContext CurrentContext => processCallStack.Any() ? processCallStack.Peek() : mainContext;

        private CancellationTokenSource cancellationSource;

        /// <summary>
        /// The process stops at its next statement in any context; a service only raises
        /// LogServicePaused.
        /// </summary>
        public void Pause()
        {
            Trace.Assert(IsDebugRunning, "Cannot pause, the debugger is not running.");

            breakOnNextCommand = true;
            allowBreakInOtherProcess = true;

            if (DebuggingService)
            {
                OnServicePause();
            }
        }

        public void Resume()
        {
            Continue();
        }

        /// <summary>
        /// Stops at the next statement in the same context, or at the end of the function or
        /// process.
        /// </summary>
        public void StepOver()
        {
            Continue(breakOnNextCommand: true);
        }
        /// <summary>
        /// Also allows a stop in another call context, so execution can halt inside a called
        /// process.
        /// </summary>
        public void StepInto()
        {
            Continue(breakOnNextCommand: true, allowBreakInOtherProcess: true);
        }

        /// <summary>
        /// All flags are written before processBlock is set, so the woken thread sees the new step
        /// mode.
        /// </summary>
        private void Continue(bool breakOnNextCommand = false, bool allowBreakInOtherProcess = false)
        {
            Trace.Assert(HasDebuggingStarted, "Cannot resume, the debugger has not started the process/service.");
            Trace.Assert(!HasDebuggingStopped, "Cannot resume, the process/service has already completed.");

            ReasonStopped = null; // Clear stop reason
            IsDebugPaused = false;
            this.breakOnNextCommand = breakOnNextCommand;
            this.allowBreakInOtherProcess = allowBreakInOtherProcess;
            // Recorded so that IsResumeProcessOutOfScope can detect stepping out of this location.
            resumeLocation = CurrentLocation;

            processBlock.Set();
        }

        /// <summary>
        /// Needs a current context; no data exists before the first ProcessStarted.
        /// </summary>
        public bool ContainsValue(string id)
        {
            return CurrentContext.ContainsDataValue(id);
        }

        /// <summary>
        /// True only for types that implement the generic IDictionary&lt;,&gt;; non-generic
        /// dictionaries are walked as ordinary objects.
        /// </summary>
        private bool IsDictionary(Type dictionaryType)
        {
            return dictionaryType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) != null;
        }

        /// <summary>
        /// Returns a DebugValue whose getter re-reads the value and walks the path each time it is
        /// evaluated, against whatever context is current then.
        /// </summary>
        public bool TryGetValue(string id, IEnumerable<string> path, out DebugValue debugValue)
        {
            if (!ContainsValue(id))
            {
                debugValue = null;

                return false;
            }

            debugValue = DebugValue.Create(id, () =>
              {
                  var result = CurrentContext.GetDataValue(id);
                  foreach (var property in path)
                  {
                      // Path segment "Item3" becomes index 2; a segment whose remainder is not an
                      // integer makes int.Parse throw.
                      if (result is IList)
                      {
                          // Ugly, but will do for now - the Item numbers in the path look like Item1, Item2, Item3, etc. with a single figure
                          var itemNumber = int.Parse(property.Replace("Item", "")) - 1;
                          result = (result as IList)[itemNumber];
                      }
                      else
                      {
                          var resultType = result.GetType();

                          // Builds Enumerable.ElementAt<KeyValuePair<TKey,TValue>> from the
                          // runtime type's first two generic arguments and calls it, so "Item1"
                          // selects the first pair in enumeration order.
                          if (IsDictionary(resultType))
                          {
                              //Ugly, but will do for now - the Item numbers in the path look like Item1, Item2, Item3, etc. with a single figure
                              var itemNumber = int.Parse(property.Replace("Item", "")) - 1;
                              //Get the T of the dictionary.
                              var typeT1 = resultType.GetGenericArguments()[0];
                              //Get the T1 of the dictionary
                              var typeT2 = resultType.GetGenericArguments()[1];
                              //Get the KeyValuePair type
                              var keyValuePairType = typeof(KeyValuePair<,>).MakeGenericType(typeT1, typeT2);
                              //Get the ElementAt Method and then its T type
                              var elementAtMethodResultType = ((System.Reflection.MethodInfo)typeof(Enumerable).GetMember("ElementAt")[0]).GetGenericArguments()[0];
                              //Make IEnumerable<T> using the T type
                              var enumerable = typeof(IEnumerable<>).MakeGenericType(elementAtMethodResultType);
                              //Make the parameters for the method, IEnumerable<T>, int
                              var paramsTypes = new Type[] { enumerable, typeof(int) };
                              //Get the method from the Enumerable class using the param types
                              var elementAtMethod = typeof(Enumerable).GetMethod("ElementAt", paramsTypes);
                              //Provide the argument types to the method call. 
                              var genericElementAtMethod = elementAtMethod.MakeGenericMethod(keyValuePairType);
                              //Provide the arguments (the dictionary, and then the index in the dictionary we want to call)
                              result = genericElementAtMethod.Invoke(result, new object[] { result, itemNumber });
                          }
                          else
                          {
                              // Looks up a public instance property by its exact name.
                              var prop = result.GetType().GetProperty(property);
                              if (prop == null)
                              {
                                  throw new Exception($"Property {property} not found.");
                              }

                              // When the flag property named by the attribute reads false, the
                              // walk stops and returns the default of the property type.
                              var taskResultAttribute = prop.GetCustomAttribute<TaskResultAttribute>();
                              if (taskResultAttribute != null && !(bool)result.GetType().GetProperty(taskResultAttribute.IsAvailablePropertyName).GetValue(result))
                              {
                                  return prop.PropertyType.GetDefaultValue();
                              }
                              result = prop.GetValue(result, null);
                          }
                      }
                  }

                  return result;
              });

            return true;
        }

        /// <summary>
        /// Lets the next root context become the main task and removes every call context.
        /// </summary>
        private void ClearContext()
        {
            mainTaskProcessContext = null;
            processCallStack.Clear();
            mainContext = null;
        }

        /// <summary>
        /// Runs as the continuation of the run's task. It clears pending steps and maps the task's
        /// final status to a stop reason.
        /// </summary>
        private void OnTaskCompleted(Task previousTask)
        {
            breakOnNextCommand = false; // There is nothing more to break on
            allowBreakInOtherProcess = false;

            if (previousTask == null)
            {
                return;
            }

            switch (previousTask.Status)
            {
                case TaskStatus.RanToCompletion:
                    ClearContext();

                    // A process outcome that did not succeed is reported as an exception, without
                    // a result.
                    if (previousTask is Task<ProcessExecution> processTask)
                    {
                        if (processTask.Result.Outcome.DidSucceed(out dynamic result, out _))
                        {
                            OnStop(StopReason.ProcessExited, result);
                        }
                        else
                        {
                            OnStop(StopReason.Exception);
                        }
                    }
                    else
                    {
                        // A service task that finished without being cancelled or faulting is
                        // reported as exited.
                        OnStop(StopReason.ProcessExited);
                    }
                    break;
                case TaskStatus.Canceled:
                    ClearContext();
                    OnStop(StopReason.StoppedByUser);
                    break;
                case TaskStatus.Faulted:
                    ClearContext();
                    // A fault from TryStartService is told apart from a fault while running.
                    if (serviceStartFailed)
                    {
                        OnStop(StopReason.ServiceStartFailed);
                    }
                    else
                    {
                        OnStop(StopReason.Exception);
                    }
                    break;
                default:
                    OnStop(StopReason.Unknown);
                    break;
            }
            // Unbinds the service logger and clears the id, after which DebuggingService is false.
            if (DebuggingService)
            {
                LogManager.Instance.RemoveLoggerBinding($"plugin_{serviceToDebugId}", ServiceTraceLogTargetName);
                serviceToDebugId = null;
            }
        }

        /// <summary>
        /// Called on the executing thread for pauses and from the continuation when the run ends.
        /// </summary>
        private void OnStop(StopReason reason, object result = null)
        {
            // JSON serializing plugin instances (which are sometimes returned as process results) and clones
            // give bizarre results.  Instead, complex types without public properties are not displayed.
            bool DisplayResult(object value)
            {
                if (value == null)
                {
                    return false;
                }

                // A complex type is shown only if it has at least one public instance property; an
                // object with none leaves ProcessResult unchanged.
                if (value.GetType().IsComplexType())
                {
                    return value.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Any();
                }

                return true;
            }

            IsDebugStopping = false;
            ReasonStopped = reason;

            // ProcessResult is cleared when the run starts, so a run without a displayable result
            // shows none.
            if (DisplayResult(result))
            {
                ProcessResult = JsonSerializer.Serialize(result, jsonSerializerOptions);
            }

            if (Stopped != null)
            {
                // Queued, so handlers can run after the executing thread has already blocked on
                // processBlock.
                debugEventScheduler.Add(() => Stopped(this, reason));
            }
        }

        /// <summary>
        /// For a process, raised on the task thread just before execution; for a service, only
        /// after it started.
        /// </summary>
        private void OnStart()
        {
            if (Started != null)
            {
                debugEventScheduler.Add(() => Started(this));
            }
        }

        private void OnEventException()
        {
            if (LogEventException != null)
            {
                debugEventScheduler.Add(() => LogEventException(this));
            }
        }

        private void OnServicePause()
        {
            if (LogServicePaused != null)
            {
                debugEventScheduler.Add(() => LogServicePaused(ServiceName));
            }
        }

        private void TryStartService()
        {
            try
            {
                // Service contexts are obtained through the context manager, which raises
                // ServiceContextCreated so their events reach this debugger.
                compiledSolution.StartService(
                    serviceToDebugId,
                    new PluginServiceContextFactory(),
                    ctx => contextManager.GetServiceContext(ctx));
            }
            catch (Exception e)
            {
                serviceStartFailed = true;
                // Keep the start failure so that it can be reported once the task has faulted.
                Exception = new AggregateException(new[] { e });

                // Rethrows so that the task faults and OnTaskCompleted reports ServiceStartFailed.
                throw;
            }
        }

        /// <summary>
        /// Determines whether the debug task has completed.
        /// </summary>
        /// <remarks>
        /// Whether a process has completed is determined by it completing normally, or due to
        /// being cancelled or faulted. A service is slightly different, since is the backgound
        /// task stops normally, this acutall signifies that the service has been stopped,
        /// and does not signify that the service has completed and cannot be restarted.
        /// </remarks>
        /// <returns><c>true</c>, if the task has completed, <c>false</c> otherwise.</returns>
        private bool DebugTaskCompleted()
        {
            // RanToCompletion does not count for a service, so only cancellation or a fault ends
            // its run.
            if (DebuggingService)
            {
                return debugTask.Status == TaskStatus.Canceled || debugTask.Status == TaskStatus.Faulted;
            }
            else
            {
                return debugTask.Status == TaskStatus.Canceled || debugTask.Status == TaskStatus.Faulted || debugTask.Status == TaskStatus.RanToCompletion;
            }
        }

        /// <summary>
        /// Resets the state of each run. Breakpoints, logpoints and the bound function loggers
        /// stay as they are.
        /// </summary>
        private void Initialize()
        {
            // Statement and call stacks are emptied here in case an earlier run was cancelled
            // while inside nested statements.
            ClearDebugStatistics();
            Exception = null;
            ReasonStopped = null;
            ProcessResult = null;
            statementIdCallStack.Clear();
            ClearContext();
            callStackItems.Clear();
        }

        /// <summary>
        /// Per-call state: the saved function ids and the data getters reported while this call
        /// ran.
        /// </summary>
        private class ProcessCallContext
        {
            private readonly Stack<string> functionStack = new Stack<string>();

            private readonly ConcurrentDictionary<string, Func<object>> dataValues = new ConcurrentDictionary<string, Func<object>>();

            public ProcessCallContext(string processId)
            {
                ProcessId = processId;
                // Distinguishes two calls of the same process in the call stack.
                UniqueId = Guid.NewGuid().ToString();
            }

            public string ProcessId { get; }

            public string CurrentFunctionId { get; set; }

            public string UniqueId { get; }

            public void PushFunction()
            {
                functionStack.Push(CurrentFunctionId);
            }

            public void PopFunction()
            {
                // Expects a matching PushFunction, restoring the id saved when the function was
                // entered.
                CurrentFunctionId = functionStack.Pop();
            }

            public void AddOrUpdateDataValue(string id, Func<object> getData)
            {
                // A later report for the same id replaces the getter.
                dataValues.AddOrUpdate(id, getData, (key, value) => getData);
            }

            public bool ContainsDataValue(string id)
            {
                return dataValues.ContainsKey(id);
            }

            public object GetDataValue(string id)
            {
                // Invokes the getter at read time; an absent id throws, so callers check
                // ContainsDataValue first.
                return dataValues[id]?.Invoke();
            }
        }
    }
}
