/*
 * Runs a compiled solution's process or service on a long-running task and pauses that task at
 * breakpoints, user pauses and steps, so callers can inspect data values while it is stopped.
 * Process and service contexts created by the solution report their progress to context_Log on the
 * executing thread. context_Log tracks a stack of process contexts, statement ids and call-stack
 * items, and blocks on processBlock until Resume, StepOver, StepInto or a stop call releases it.
 * Stop and start notifications, trace lines and service events are queued on a DebugEventScheduler
 * rather than raised directly. Per-statement timings are collected into DebugStatistics keyed by
 * statement id.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Runtime.API;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.IxnoTo.API.Debug
{
    /// <summary>
    /// Debugger for solutions.
    /// </summary>
    [Serializable]
    public class Debugger : IDisposable
    {
        /// <summary>
        /// Source of the ContextManager events that attach the debugger to each new process or
        /// service context, and the object that executes processes and starts or stops services.
        /// </summary>
        private readonly CompiledSolution compiledSolution;
        /// <summary>
        /// Starts signalled so execution runs freely; StopAndWaitForResume resets it to block the
        /// executing thread, and Continue sets it again.
        /// </summary>
        private readonly ManualResetEvent processBlock = new ManualResetEvent(true);
        /// <summary>
        /// One context per running process invocation, innermost on top; a child process started
        /// from another is pushed above its caller.
        /// </summary>
        private Stack<ProcessCallContext> processCallStack = new Stack<ProcessCallContext>();
        /// <summary>
        /// Statement ids pushed on ProcessStatement and popped on ProcessStatementEnd, so nested
        /// statements appear innermost first in StatementIdsInStack.
        /// </summary>
        private Stack<string> statementIdCallStack = new Stack<string>();
        private Task debugTask;
        private Task continueWithTask;
        private CancellationTokenSource cancellationSource;
        private bool breakOnNextCommand;
        private bool allowBreakInOtherProcess;
        private ProcessCallContext mainContext;
        /// <summary>
        /// Statement id that was current when execution was last continued;
        /// IsResumeProcessOutOfScope compares it against every context on the stack.
        /// </summary>
        private string resumeLocation = "";
        /// <summary>
        /// Non-null only while a service is being debugged; DebuggingService is derived from it.
        /// </summary>
        private string serviceToDebugId;
        private bool serviceStartFailed;
        /// <summary>
        /// Keeps the service debug task alive after the service starts; StopService sets it so the
        /// task can end.
        /// </summary>
        private ManualResetEvent serviceBlock;
        private readonly DebugEventScheduler debugEventScheduler;
        /// <summary>
        /// Statement ids whose plugin logger is already bound to the current-function target, so
        /// BindLogger runs once per id for the debugger's lifetime.
        /// </summary>
        private HashSet<string> functionsBoundToCurrentFunctionLogTarget = new HashSet<string>();
        /// <summary>
        /// Filled by the current-function log target and cleared at each new statement, so it holds
        /// only the lines written since the latest statement began.
        /// </summary>
        private List<string> currentFunctionLog = new List<string>();
        private string serviceName = string.Empty;
        /// <summary>
        /// Context that was current at the last stop; StepOver only stops again in this same
        /// context unless allowBreakInOtherProcess is set.
        /// </summary>
        private ProcessCallContext previousContext;
        /// <summary>
        /// Set at every statement end and cleared on an exception; with breakOnNextCommand it lets
        /// a step stop at the end of a function or process.
        /// </summary>
        private bool canStepOverToEndOfFunction;
        private Stack<CallStackItem> callStackItems = new Stack<CallStackItem>();
        private ConcurrentDictionary<string, DebugStatistics> debugStatistics = new ConcurrentDictionary<string, DebugStatistics>();
        /// <summary>
        /// Shared with DebugValue.Create; cleared on Resume and Initialize, and read back by id for
        /// copying to the clipboard.
        /// </summary>
        private Dictionary<string, string> largeStringDebugValues = new Dictionary<string, string>();
        /// <summary>
        /// Settings used only when OnStop serializes a process result into ProcessResult.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings =
            new Newtonsoft.Json.JsonSerializerSettings()
            {
                ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace,
            };

        /// <summary>
        /// False for null and for objects whose runtime type has no public instance properties,
        /// such as a boxed int.
        /// </summary>
        internal static bool HasPublicProperties(object obj) =>
            obj?.GetType()?
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)?
                .Any() == true;

        /// <summary>
        /// Statement id of the last logpoint reached; the trace target's handler reads it when a
        /// line is logged.
        /// </summary>
        private string traceLogLocation = string.Empty;
        /// <summary>
        /// Log target that forwards logpoint output to the TraceLog event.
        /// </summary>
        private const string TraceLogTargetName = "debugTraceLog";
        /// <summary>
        /// Log target that appends statement output to currentFunctionLog.
        /// </summary>
        private const string CurrentFunctionLogTargetName = "debugCurrentFunctionLog";

        /// <summary>
        /// Layout passes only the message text, with no timestamp or level.
        /// </summary>
        private const string LogLayout = "${message}";

        /// <summary>
        /// Fired when the debugger stops on a line of code.
        /// </summary>
        public event StoppedDelegate Stopped;
        public delegate void StoppedDelegate(Debugger debugger, StopReason reason);

        /// <summary>
        /// Fired when the debugger has started an execution.
        /// </summary>
        public event StartedDelegate Started;
        public delegate void StartedDelegate(Debugger debugger);

        public event TraceLogDelegate TraceLog;
        public delegate void TraceLogDelegate(string traceLogLocation, string message);

        public event LogServiceEventFireDelegate ServiceEventFire;
        public delegate void LogServiceEventFireDelegate(string eventName, DateTime eventFireTime);

        public event LogEventExceptionDelegate LogEventException;
        public delegate void LogEventExceptionDelegate(Debugger debugger);

        public event LogServicePausedDelegate LogServicePaused;
        public delegate void LogServicePausedDelegate(string serviceName);

        /// <summary>
        /// Statement ids that trigger a BreakpointReached stop; RemoveAllBreakpoints replaces the
        /// bag instead of emptying it.
        /// </summary>
        public ConcurrentBag<string> Breakpoints { get; private set; }

        /// <summary>
        /// Statement ids whose plugin logger output goes to TraceLog; adding or removing an id
        /// binds or unbinds that logger through Logpoints_CollectionChanged.
        /// </summary>
        public ConcurrentObservableBag<string> Logpoints { get; private set; }

        /// <summary>
        /// Why execution last stopped; StopAtEndOfLastFunction marks a step that halted at the end
        /// of a function or process rather than at a statement.
        /// </summary>
        public enum StopReason
        {
            BreakpointReached,
            Exception,
            StoppedByUser,
            ProcessExited,
            Unknown,
            ServiceStartFailed,
            StopAtEndOfLastFunction,
        }

        /// <summary>
        /// Null while the target is running; set by OnStop and cleared by Continue and Initialize.
        /// </summary>
        public StopReason? ReasonStopped { get; private set; }

        /// <summary>
        /// JSON of the value a debugged process returned, set only when that value has public
        /// instance properties.
        /// </summary>
        public string ProcessResult { get; private set; }

        /// <summary>
        /// Holds the exception from a ProcessException event or a failed service start; Initialize
        /// clears it for each run.
        /// </summary>
        public AggregateException Exception { get; private set; }

        public IReadOnlyList<string> CurrentFunctionLog => currentFunctionLog;

        /// <summary>
        /// Both ContextManager handlers must be attached before anything is executed, because
        /// contexts are only hooked at the moment they are created.
        /// </summary>
        public Debugger(CompiledSolution compiledSolution)
        {
            Breakpoints = new ConcurrentBag<string>();
            Logpoints = new ConcurrentObservableBag<string>();
            Logpoints.CollectionChanged += Logpoints_CollectionChanged;
            this.compiledSolution = compiledSolution;

            this.compiledSolution.ContextManager.ProcessContextCreated += ContextManager_ProcessContextCreated;
            this.compiledSolution.ContextManager.ServiceContextCreated += ServiceContextCreated;

            LogManager.Instance.InitializeLogTarget(
                TraceLogTargetName,
                (text) =>
                    {
                        if (TraceLog != null)
                        {
                            // The location is copied when the line is logged, so a later logpoint
                            // that changes traceLogLocation before the scheduler runs does not
                            // relabel this line.
                            var traceLocation = traceLogLocation;
                            debugEventScheduler.Add(
                                () =>
                                {
                                    TraceLog(traceLocation, text);
                                });
                        }
                    },
                    LogLayout);

            LogManager.Instance.InitializeLogTarget(
                CurrentFunctionLogTargetName,
                (text) => currentFunctionLog.Add(text),
                LogLayout,
                true);

            // The scheduler must be running before Start or Stop events are queued; the trace
            // lambda reads this field only when a line is logged.
            debugEventScheduler = new DebugEventScheduler();
            debugEventScheduler.Start();
        }

        public void RemoveAllBreakpoints()
        {
            // A new empty bag replaces the old one, so the ProcessStatement check sees no
            // breakpoints from then on.
            Breakpoints = new ConcurrentBag<string>();
        }

        public void RemoveAllLogpoints()
        {
            // Bindings are removed here explicitly because the replacement bag raises no Remove
            // notifications for the old ids.
            foreach (var logpoint in Logpoints)
                LogManager.Instance.RemoveLoggerBinding("plugin_" + logpoint, TraceLogTargetName);

            Logpoints = new ConcurrentObservableBag<string>();
            // The handler has to be attached to the new bag, or logpoints added later would never
            // be bound.
            Logpoints.CollectionChanged += Logpoints_CollectionChanged;
        }

        /// <summary>
        /// Any running debug session is stopped and waited for first, so at most one execution is
        /// driven by this debugger at a time.
        /// </summary>
        public void StartProcess(string processId, IDictionary<string, object> parameters = null)
        {
            if (HasDebuggingStarted)
            {
                if (DebuggingService)
                    StopService(true);
                else
                    StopProcess(true);
            }

            // Resets per-run state; breakpoints, logpoints and the set of bound function loggers
            // carry over between runs.
            Initialize();
            serviceToDebugId = null;

            MainProcessId = processId;

            // Marks unobserved task exceptions as observed so a faulted debug task does not raise
            // them later on the finalizer thread.
            TaskScheduler.UnobservedTaskException += (x, y) => y.SetObserved();

            cancellationSource = new CancellationTokenSource();

            // Passing the token means that if it is cancelled before the task starts, the task
            // ends Canceled without executing the process.
            debugTask = new Task<object>(() =>
                {
                    OnStart();
                    return compiledSolution.Execute(processId, parameters);
                },
                cancellationSource.Token,
                TaskCreationOptions.LongRunning);

            // The continuation runs whatever the outcome, and OnTaskCompleted maps the final task
            // status to a stop reason.
            continueWithTask = debugTask.ContinueWith(OnTaskCompleted);

            debugTask.Start();
        }

        /// <summary>
        /// Same restart sequence as StartProcess, but the task body starts the service and then
        /// waits, so the service keeps handling events until it is stopped.
        /// </summary>
        public void StartService(string serviceId, string serviceName)
        {
            if (HasDebuggingStarted)
            {
                if (DebuggingService)
                    StopService(true);
                else
                    StopProcess(true);
            }

            Initialize();

            // Cleared per run so OnTaskCompleted reports ServiceStartFailed only for a start
            // failure in this run.
            serviceStartFailed = false;
            this.serviceName = serviceName;
            serviceToDebugId = serviceId;

            TaskScheduler.UnobservedTaskException += (x, y) => y.SetObserved();

            cancellationSource = new CancellationTokenSource();

            serviceBlock = new ManualResetEvent(false);

            // A failed start makes this task Faulted; otherwise it waits on serviceBlock and, once
            // StopService has cancelled the token, throws OperationCanceledException, so it
            // normally ends Canceled and never RanToCompletion.
            debugTask = new Task(
                () =>
                {
                    TryStartService();
                    OnStart();
                    serviceBlock.WaitOne();
                    cancellationSource.Token.ThrowIfCancellationRequested();
                },
                cancellationSource.Token,
                TaskCreationOptions.LongRunning);

            continueWithTask = debugTask.ContinueWith(OnTaskCompleted);

            debugTask.Start();
        }

        /// <summary>
        /// Does not block anything itself: the flags make the next ProcessStatement in any context
        /// stop with StoppedByUser.
        /// </summary>
        public void Pause()
        {
            Trace.Assert(IsDebugRunning, "Cannot pause, the debugger is not running.");
            breakOnNextCommand = true;
            allowBreakInOtherProcess = true;

            if (DebuggingService)
                OnServicePause();
        }

        public bool IsDebugStopping { get; private set; }

        /// <summary>
        /// Cancellation takes effect at the executing thread's next log event or, if it is paused,
        /// as soon as Resume wakes it and StopAndWaitForResume checks the token.
        /// </summary>
        public void StopProcess(bool waitForProcessEnd = false)
        {
            if (!HasDebuggingStarted)
                return;

            if (!HasDebuggingStopped)
            {
                cancellationSource.Cancel();
                IsDebugStopping = true;

                if (IsDebugPaused)
                    Resume();

                // Waits for the continuation so ClearContext and the Stopped queuing have run
                // before this returns.
                if (waitForProcessEnd)
                    continueWithTask.Wait();
            }
        }

        public void StopService(bool waitForServiceEnd = false)
        {
            if (!HasDebuggingStarted)
                return;

            if (!HasDebuggingStopped)
            {
                // The service is stopped first, then the token is cancelled and serviceBlock set
                // so the waiting task body wakes and throws as cancelled.
                compiledSolution.StopService(serviceToDebugId);

                cancellationSource.Cancel();
                IsDebugStopping = true;

                if (IsDebugPaused)
                    Resume();

                serviceBlock.Set();

                if (waitForServiceEnd)
                    continueWithTask.Wait();
            }
        }

        public void Resume()
        {
            // Stored large strings belong to the values shown at the stop being left, so they are
            // discarded before running on.
            largeStringDebugValues.Clear();
            Continue();
        }

        /// <summary>
        /// Stops at the next statement only in the context of the last stop, so statements inside
        /// child processes run without stopping.
        /// </summary>
        public void StepOver()
        {
            Continue(breakOnNextCommand: true);
        }

        /// <summary>
        /// Also allows stopping in another process context, so the step enters a child process
        /// started by the current statement.
        /// </summary>
        public void StepInto()
        {
            Continue(breakOnNextCommand: true, allowBreakInOtherProcess: true);
        }

        public bool IsDebugPaused { get; private set; }

        /// <summary>
        /// Walks from a data value into nested members, one path segment per level, and consumes
        /// the caller's queue. List and dictionary segments have the form ItemN with N starting at
        /// 1, so Item3 selects index 2; any other segment is read as a public property name.
        /// </summary>
        public bool TryGetValue(string id, Queue<string> path, out DebugValue debugValue)
        {
            if (!TryGetDataValue(id, out var value))
            {
                debugValue = null;
                return false;
            }

            while (path.Any())
            {
                var name = path.Dequeue();

                // Lists are tested first, so a type that is both a list and a dictionary is
                // indexed as a list.
                if (value is IList list)
                {
                    var index = int.Parse(name.Replace("Item", "")) - 1;
                    value = list[index];
                }
                else
                {
                    var type = value.GetType();

                    if (IsDictionary(type))
                    {
                        var index = int.Parse(name.Replace("Item", "")) - 1;

                        var keyType = type.GetGenericArguments()[0];
                        var valueType = type.GetGenericArguments()[1];
                        var delegateType = typeof(KeyValuePair<,>).MakeGenericType(keyType, valueType);
                        // Dictionaries have no positional indexer, so Enumerable.ElementAt is made
                        // generic over KeyValuePair<key, value> by reflection; the first Invoke
                        // argument is ignored because ElementAt is static.
                        value = typeof(Enumerable).GetMethod("ElementAt").MakeGenericMethod(delegateType).Invoke(value, new[] { value, index });
                    }
                    else
                    {
                        var property = value.GetType().GetProperty(name);

                        if (property == null)
                            throw new Exception($"Property {name} not found.");

                        value = property.GetValue(value);
                    }
                }
            }

            // Values are wrapped only after the full path has been followed, so only the final
            // member is turned into a DebugValue.
            debugValue = DebugValue.Create(id, value, largeStringDebugValues);

            return true;
        }

        /// <summary>
        /// True when the type implements IDictionary&lt;,&gt; for any key and value types.
        /// </summary>
        private bool IsDictionary(Type dictionaryType)
        {
            return dictionaryType.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) != null;
        }

        public bool TryGetValue(string id, out DebugValue debugValue)
        {
            if (TryGetDataValue(id, out var value))
            {
                debugValue = DebugValue.Create(id, value, largeStringDebugValues);
                return true;
            }
            debugValue = null;
            return false;
        }

        /// <summary>
        /// Stored getters are invoked here, so a value reflects its state at the time it is read
        /// rather than when it was logged.
        /// </summary>
        private bool TryGetDataValue(string id, out object dataValue)
        {
            if (!ProcessCallStack.Any())
            {
                // With no process on the stack, mainContext keeps the main process's values
                // readable, as when stopped at its end.
                if (mainContext != null)
                    return mainContext.TryGetDataValue(id, out dataValue);
                dataValue = null;
                return false;
            }

            // Stack enumeration starts at the innermost process, so an id present in several
            // contexts resolves to the most recently started one.
            foreach (var processCallContext in ProcessCallStack)
            {
                if (processCallContext.TryGetDataValue(id, out dataValue))
                {
                    return true;
                }
            }

            dataValue = null;
            return false;
        }

        public void SetLargeStringDebugValueToClipboardForCopy(string id)
        {
            // Throws KeyNotFoundException if the id was not stored by DebugValue.Create since the
            // last Resume or Initialize.
            ClipboardHelpers.SetText(largeStringDebugValues[id]);
        }

        public string CurrentLocation
        {
            // Holds the id of the statement most recently reached in the current context; empty
            // when there is no context.
            get => CurrentContext?.CurrentFunctionId ?? string.Empty;
            private set => CurrentContext.CurrentFunctionId = value;
        }

        /// <summary>
        /// Innermost statement first, since Stack.ToArray returns items in pop order.
        /// </summary>
        public string[] StatementIdsInStack => statementIdCallStack.ToArray();

        public bool DebuggingService => serviceToDebugId != null;

        public string ServiceName => serviceName;

        public string StepOverFunctionEndLocation { get; private set; }

        public string MainProcessId { get; private set; }

        /// <summary>
        /// Counts processes currently running, nested ones included; zero before the first
        /// ProcessStart and after a run ends.
        /// </summary>
        public int ProcessCallStackCount => processCallStack.Count;

        public Stack<CallStackItem> CallStackItems => callStackItems;

        public bool HasDebuggingStarted => debugTask != null;

        public bool IsDebugRunning => HasDebuggingStarted && !HasDebuggingStopped && !IsDebugPaused;

        /// <summary>
        /// A service run counts as stopped only when its task is cancelled or faulted, as
        /// DebugTaskCompleted defines.
        /// </summary>
        public bool HasDebuggingStopped => HasDebuggingStarted && DebugTaskCompleted();

        public DebugStatistics[] Statistics => debugStatistics.Values.ToArray();

        /// <summary>
        /// Called from a caller's thread while the executing thread is blocked in
        /// StopAndWaitForResume; setting processBlock last ensures the flags and resumeLocation are
        /// in place before that thread reads them.
        /// </summary>
        private void Continue(bool breakOnNextCommand = false, bool allowBreakInOtherProcess = false)
        {
            Trace.Assert(HasDebuggingStarted, "Cannot resume, the debugger has not started the process/service.");
            Trace.Assert(!HasDebuggingStopped, "Cannot resume, the process/service has already completed.");

            ReasonStopped = null;
            IsDebugPaused = false;
            this.breakOnNextCommand = breakOnNextCommand;
            this.allowBreakInOtherProcess = allowBreakInOtherProcess;
            resumeLocation = CurrentLocation;
            processBlock.Set();
        }
        /// <summary>
        /// Receives every progress event from every hooked process context on the executing thread.
        /// Checking the token first makes a stop request take effect at the next event even while
        /// nothing is paused.
        /// </summary>
        private void context_Log(ProcessLogType logType, string id, string fullName, Func<object> getData)
        {
            cancellationSource?.Token.ThrowIfCancellationRequested();

            // For a ProcessStart this stores the getter in the caller's context, before the new
            // context is pushed.
            if (getData != null && CurrentContext != null)
                CurrentContext.AddOrUpdateDataValue(id, getData);

            // End statistics are recorded before any stop and start statistics after the switch,
            // so time spent paused at a statement's own breakpoint is not counted as its execution
            // time.
            UpdateDebugEndStatistics(logType, id);

            switch (logType)
            {
                case ProcessLogType.ProcessStart:
                    ProcessCallStack.Push(new ProcessCallContext(id));
                    callStackItems.Push(new CallStackItem(ProcessCallStack.Peek().ProcessId, ProcessCallStack.Peek().UniqueId));

                    // The first process pushed onto an empty stack becomes mainContext, including
                    // a later top-level process started while debugging a service.
                    if (processCallStack.Count == 1)
                        mainContext = CurrentContext;

                    break;

                case ProcessLogType.ProcessEnd:
                    // The child check runs before the pop, while the ending process's context is
                    // still current, so it is compared with previousContext.
                    StopAtEndOfChildProcessIfStepping(id);

                    processCallStack.Pop();

                    // Runs after the pop, when an empty stack makes CurrentContext fall back to
                    // mainContext, so the stop still shows the main process's values.
                    StopAtEndOfMainProcessIfStepping(id);

                    callStackItems.Pop();

                    // If the step began in a statement no longer on any context, stepping may
                    // continue in whichever process runs next, such as the caller.
                    if (BreakInResumeProcess())
                        allowBreakInOtherProcess = true;

                    break;

                case ProcessLogType.ProcessFunctionCallStart:
                    // Saves the current statement id so the call's end can restore it.
                    CurrentContext.PushFunction();
                    break;

                case ProcessLogType.ProcessFunctionCallEnd:
                    CurrentContext.PopFunction();

                    // After a step, execution halts when the function returns instead of running
                    // on until the caller's next statement.
                    if (CanStepOverToEndOfExecutionPathOrProcess())
                        StopAndWaitForResume(StopReason.StopAtEndOfLastFunction);

                    break;

                case ProcessLogType.ProcessStatement:
                    CurrentLocation = id;

                    statementIdCallStack.Push(CurrentLocation);

                    // Cleared per statement so CurrentFunctionLog holds only output written for
                    // the statement about to run.
                    currentFunctionLog.Clear();

                    if (!functionsBoundToCurrentFunctionLogTarget.Contains(CurrentLocation))
                    {
                        LogManager.Instance.BindLogger(
                            "plugin_" + CurrentLocation,
                            CurrentFunctionLogTargetName,
                            LogLevel.Debug);

                        functionsBoundToCurrentFunctionLogTarget.Add(CurrentLocation);
                    }

                    // Breakpoints take precedence over stepping; both update previousContext so
                    // the next StepOver stays within the process that stopped.
                    if (Breakpoints.Contains(id))
                    {
                        previousContext = CurrentContext;
                        StopAndWaitForResume(StopReason.BreakpointReached);
                    }
                    else if (breakOnNextCommand)
                    {
                        if (previousContext == CurrentContext || allowBreakInOtherProcess)
                        {
                            previousContext = CurrentContext;
                            StopAndWaitForResume(StopReason.StoppedByUser);
                        }
                    }

                    // Set after any stop, so trace lines written while this statement runs are
                    // labelled with its id.
                    if (Logpoints.Contains(id))
                        traceLogLocation = id;

                    break;

                case ProcessLogType.ProcessStatementEnd:
                    statementIdCallStack.Pop();

                    // Records where the last statement ended and arms
                    // CanStepOverToEndOfExecutionPathOrProcess for the next function or process
                    // end.
                    StepOverFunctionEndLocation = id;
                    canStepOverToEndOfFunction = true;

                    break;

                case ProcessLogType.ProcessException:
                    // For this event the getter supplies the exception; any other object becomes
                    // null through the as cast.
                    Exception = new AggregateException(getData() as Exception);
                    canStepOverToEndOfFunction = false;

                    // When debugging a process, only exceptions in the main process stop
                    // execution; in a service no stop happens and LogEventException is queued
                    // instead.
                    if (!DebuggingService)
                    {
                        if (CurrentContext == mainContext)
                            StopAndWaitForResume(StopReason.Exception);
                    }
                    else
                    {
                        OnEventException();
                    }
                    break;
            }

            UpdateDebugStartStatistics(logType, id);
        }


        /// <summary>
        /// True only while stepping, after at least one statement has ended, and in the context of
        /// the last stop unless other processes are allowed.
        /// </summary>
        private bool CanStepOverToEndOfExecutionPathOrProcess()
        {
            return canStepOverToEndOfFunction && breakOnNextCommand
                && (previousContext == CurrentContext || allowBreakInOtherProcess);
        }

        private bool BreakInResumeProcess()
        {
            return breakOnNextCommand && IsResumeProcessOutOfScope();
        }

        /// <summary>
        /// True when processes are running and none of them is positioned at the statement
        /// execution was resumed from.
        /// </summary>
        private bool IsResumeProcessOutOfScope()
        {
            return ProcessCallStackCount > 0 && !ProcessCallStack.Any(c => c.CurrentFunctionId == resumeLocation);
        }

        private void StopAtEndOfMainProcessIfStepping(string id)
        {
            if (CanStepOverToEndOfExecutionPathOrProcess() && mainContext.ProcessId == id)
                StopAndWaitForResume(StopReason.StopAtEndOfLastFunction);
        }

        private void StopAtEndOfChildProcessIfStepping(string id)
        {
            if (CanStepOverToEndOfExecutionPathOrProcess() && mainContext.ProcessId != id)
                StopAndWaitForResume(StopReason.StopAtEndOfLastFunction);
        }

        private Stack<ProcessCallContext> ProcessCallStack => processCallStack;

        private void ClearDebugStatistics()
        {
            debugStatistics.Clear();
        }

        /// <summary>
        /// Runs only for ProcessStatement events, pushing a start time for that statement id.
        /// </summary>
        private void UpdateDebugStartStatistics(ProcessLogType logType, string location)
        {
            if (logType != ProcessLogType.ProcessStatement)
                return;

            var debugStatistics = GetStatisticsForLocation(location);
            debugStatistics.UpdateStartStatistics();
        }

        /// <summary>
        /// Runs only for ProcessStatementEnd events, closing the most recent start for that
        /// statement id.
        /// </summary>
        private void UpdateDebugEndStatistics(ProcessLogType logType, string location)
        {
            if (logType != ProcessLogType.ProcessStatementEnd)
                return;

            var debugStatistics = GetStatisticsForLocation(location);
            debugStatistics.UpdateEndStatistics();
        }

        private DebugStatistics GetStatisticsForLocation(string location)
        {
            // GetOrAdd creates the entry on first sight of a location, so the first execution of a
            // statement needs no prior setup.
            return debugStatistics.GetOrAdd(location, key => new DebugStatistics(key));
        }

        /// <summary>
        /// Blocks the executing thread until Continue or a stop call sets processBlock. The event
        /// is reset before OnStop queues Stopped, so a resume issued from that handler cannot be
        /// lost. Stepping flags are cleared so one step stops once.
        /// </summary>
        private void StopAndWaitForResume(StopReason reason)
        {
            processBlock.Reset();

            IsDebugPaused = true;
            breakOnNextCommand = false;
            allowBreakInOtherProcess = false;

            OnStop(reason);

            processBlock.WaitOne();
            IsDebugPaused = false;
            // After a wake-up caused by StopProcess or StopService, this throws
            // OperationCanceledException and unwinds the executing process.
            cancellationSource?.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Continuation of the debug task; the Canceled and Faulted branches cover stop requests
        /// and errors, including a failed service start.
        /// </summary>
        private void OnTaskCompleted(Task previousTask)
        {
            breakOnNextCommand = false;
            allowBreakInOtherProcess = false;

            if (previousTask != null)
            {
                if (previousTask.Status == TaskStatus.RanToCompletion)
                {
                    ClearContext();
                    // Only the process task is a Task<object>; a service task yields no result
                    // here.
                    OnStop(StopReason.ProcessExited, (previousTask as Task<object>)?.Result);
                }
                else if (previousTask.Status == TaskStatus.Canceled)
                {
                    ClearContext();
                    OnStop(StopReason.StoppedByUser);
                }
                else if (previousTask.Status == TaskStatus.Faulted)
                {
                    ClearContext();
                    if (serviceStartFailed)
                        OnStop(StopReason.ServiceStartFailed);
                    else
                        OnStop(StopReason.Exception);
                }
                else
                {
                    // Any other status leaves the process stack and mainContext in place.
                    OnStop(StopReason.Unknown);
                }
            }
        }

        private void OnStop(StopReason reason, object result = null)
        {
            // Clears the stopping flag, because every stop or exit reported through here ends any
            // pending stop request.
            IsDebugStopping = false;
            ReasonStopped = reason;
            // A result is serialized only when it exposes public instance properties. Otherwise
            // ProcessResult stays null, as Initialize left it for this run.
            if (result != null && HasPublicProperties(result))
            {
                ProcessResult = Newtonsoft.Json.JsonConvert.SerializeObject(result, jsonSerializerSettings);
            }
            // Handlers are queued on the scheduler, not called on the executing thread, so they
            // cannot block execution while it is paused.
            if (Stopped != null)
                debugEventScheduler.Add(() => Stopped(this, reason));
        }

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
                debugEventScheduler.Add(() => LogEventException(this));
        }

        private void OnServicePause()
        {
            if (LogServicePaused != null)
                debugEventScheduler.Add(() => LogServicePaused(ServiceName));
        }

        private void ClearContext()
        {
            ProcessCallStack.Clear();
            mainContext = null;
        }

        /// <summary>
        /// Falls back to mainContext when no process is running, so values and locations stay
        /// available after the main process ends.
        /// </summary>
        private ProcessCallContext CurrentContext
        {
            get
            {
                if (!ProcessCallStack.Any())
                    return mainContext;

                return ProcessCallStack.Peek();
            }
        }

        /// <summary>
        /// Attaches context_Log to every process context the solution creates, nested ones
        /// included.
        /// </summary>
        private void ContextManager_ProcessContextCreated(IProcessContext newProcessContext)
        {
            newProcessContext.LogEvent += context_Log;
        }

        private void ServiceContextCreated(IServiceContext serviceContext)
        {
            serviceContext.LogEvent += ServiceContext_LogEvent;
        }

        /// <summary>
        /// Only ServiceEventFiredInProcess is forwarded; its time is taken when the debugger
        /// receives the event, not from the event data.
        /// </summary>
        private void ServiceContext_LogEvent(ServiceLogType logType, string id, params object[] data)
        {
            if (logType == ServiceLogType.ServiceEventFiredInProcess)
            {
                if (ServiceEventFire != null)
                    debugEventScheduler.Add(() => ServiceEventFire(id, DateTime.Now));
            }
        }


        /// <summary>
        /// Keeps logger bindings in step with the Logpoints bag; only Add and Remove actions are
        /// handled.
        /// </summary>
        private void Logpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                    LogManager.Instance.BindLogger("plugin_" + item, TraceLogTargetName,LogLevel.Debug);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                    LogManager.Instance.RemoveLoggerBinding("plugin_" + item, TraceLogTargetName);
            }
        }

        /// <summary>
        /// Records the failure and rethrows so the debug task faults and OnTaskCompleted reports
        /// ServiceStartFailed with the exception available.
        /// </summary>
        private void TryStartService()
        {
            try
            {
                compiledSolution.StartService(serviceToDebugId);
            }
            catch (Exception ex)
            {
                serviceStartFailed = true;
                Exception = new AggregateException(ex);
                throw;
            }
        }

        /// <summary>
        /// RanToCompletion is ignored for services because their task is expected to end by
        /// cancellation.
        /// </summary>
        private bool DebugTaskCompleted()
        {
            return DebuggingService
                ? debugTask.Status == TaskStatus.Canceled || debugTask.Status == TaskStatus.Faulted
                : debugTask.Status == TaskStatus.Canceled || debugTask.Status == TaskStatus.Faulted || debugTask.Status == TaskStatus.RanToCompletion;
        }

        /// <summary>
        /// Clears everything tied to the previous run; breakpoints, logpoints and function logger
        /// bindings are kept.
        /// </summary>
        private void Initialize()
        {
            ClearDebugStatistics();
            Exception = null;
            ReasonStopped = null;
            ProcessResult = null;
            statementIdCallStack.Clear();
            ClearContext();
            callStackItems.Clear();
            largeStringDebugValues.Clear();
        }

        /// <summary>
        /// Stops and waits for any run before removing log targets, so no log line reaches a
        /// removed target mid-run; the scheduler stops last.
        /// </summary>
        public void Dispose()
        {
            if (DebuggingService)
                StopService(true);
            else
                StopProcess(true);

            var logManager = LogManager.Instance;
            logManager.RemoveLogTarget(TraceLogTargetName);
            logManager.RemoveLogTarget(CurrentFunctionLogTargetName);

            debugEventScheduler.Stop();
        }

        /// <summary>
        /// Per-invocation state of one running process: the current statement id, saved ids of
        /// enclosing function calls, and getters for data values logged in that process.
        /// </summary>
        private class ProcessCallContext
        {
            private Stack<string> functionStack = new Stack<string>();
            private ConcurrentDictionary<string, Func<object>> dataValues =
                new ConcurrentDictionary<string, Func<object>>();

            public ProcessCallContext(string processId)
            {
                ProcessId = processId;
                // Distinguishes separate invocations of the same process id on the call stack.
                UniqueId = Guid.NewGuid().ToString();
            }

            public string ProcessId { get; private set; }
            public string CurrentFunctionId { get; set; }
            public string UniqueId { get; private set; }

            public void PushFunction() => functionStack.Push(CurrentFunctionId);

            public void PopFunction() => CurrentFunctionId = functionStack.Pop();

            /// <summary>
            /// Later getters for the same id replace earlier ones, so the latest logged value wins.
            /// </summary>
            public void AddOrUpdateDataValue(string id, Func<object> getData)
                => dataValues.AddOrUpdate(id, getData, (key, value) => getData);

            public bool TryGetDataValue(string id, out object dataValue)
            {
                if (dataValues.TryGetValue(id, out var func))
                {
                    // A stored null getter yields a null value, and the lookup still reports the
                    // id as found.
                    dataValue = func?.Invoke();
                    return true;
                }

                dataValue = null;
                return false;
            }
        }
    }

    /// <summary>
    /// Captures statistics about execution portion of a process, as collected by the debugger.
    /// </summary>
    [Serializable]
    public class DebugStatistics
    {
        /// <summary>
        /// A stack, so nested or recursive runs of one location match each end to the most recent
        /// start.
        /// </summary>
        private Stack<DateTime> startTimes;
        private IList<TimeSpan> executionTimes;

        /// <summary>
        /// The unique location of the execution portion in the solution, e.g. statement ID.
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// The number of times that this execution portion ran.
        /// </summary>
        public int NumberOfExecutions { get { return executionTimes.Count; } }

        /// <summary>
        /// The sum of all execution times. Returns zero time span if no executions have been recorded yet.
        /// </summary>
        public TimeSpan TotalExecutionTime
        {
            get
            {
                // Sums ticks; for runs of 10 and 15 ticks this gives a 25-tick span.
                return executionTimes.Any() ? new TimeSpan(executionTimes.Sum(time => time.Ticks)) : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The average of all execution times. Returns zero time span if no executions have been recorded yet.
        /// </summary>
        public TimeSpan AverageExecutionTime
        {
            get
            {
                // Averages ticks as a double and rounds with Convert.ToInt64, which rounds halves
                // to even: runs of 10 and 15 ticks average 12.5 and give 12 ticks.
                return executionTimes.Any() ?
                    new TimeSpan(Convert.ToInt64(executionTimes.Average(time => time.Ticks))) :
                    TimeSpan.Zero;
            }
        }

        public DebugStatistics(string location)
        {
            startTimes = new Stack<DateTime>();
            executionTimes = new List<TimeSpan>();
            Location = location;
        }

        public void UpdateStartStatistics() => startTimes.Push(DateTime.Now);

        /// <summary>
        /// Throws when called without a matching start; each end consumes one start time and adds
        /// one execution.
        /// </summary>
        public void UpdateEndStatistics()
        {
            if (!startTimes.Any())
                throw new Exception("No start times have been registered.");

            var startTime = startTimes.Pop();
            executionTimes.Add(DateTime.Now.Subtract(startTime));
        }
    }
}
