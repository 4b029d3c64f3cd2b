using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Runtime.API.Collections;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.API
{
    /// <summary>
    /// Provides the methods and properties to debug a process.
    /// </summary>
    [Serializable]
    public class Debugger : IDisposable
    {
        /// <summary>Defines the reason that the debugger has stopped.</summary>
        public enum StopReason
        {
            /// <summary>The breakpoint was reached.</summary>
            BreakpointReached,

            /// <summary>The process end was reached.</summary>
            ProcessEndReached,

            /// <summary>The process exited due to an exception.</summary>
            Exception,

            /// <summary>The debugger was stopped by the user.</summary>
            StoppedByUser,

            /// <summary>The process has exited.</summary>
            ProcessExited,

            /// <summary>The reason is unknown.</summary>
            Unknown
        };

        /// <summary>Represents an event that is triggered on the start of process execution.</summary>
        /// <param name="debugger">The debugger instance.</param>
        public delegate void StartedDelegate(Debugger debugger);

        /// <summary>Represents an event that is triggered on an end of process execution, either due to the end of the process, an exception or due to the debugger being stopped.</summary>
        /// <param name="debugger">The debugger instance.</param>
        /// <param name="reason">The reason that the debugger has stopped.</param>
        public delegate void StoppedDelegate(Debugger debugger, StopReason reason);

        /// <summary>Represents an event that is triggered when a log message is written.</summary>
        /// <param name="debugger">The debugger instance.</param>
        /// <param name="message">The message to output as a log.</param>
        public delegate void TraceLogDelegate(Debugger debugger, string message);

        /// <summary>Stores the context of the executing process.</summary>
        /// <remarks>
        /// A process is executed using this class to track the data items and the current function being worked on.
        /// When a process is started/called, a context is created and stored in the collection of context's held by the debugger.
        /// </remarks>
        private class ProcessCallContext
        {
            /// <summary>Initializes an instance of the ProcessCallContext.</summary>
            public ProcessCallContext(string processId)
            {
                ProcessId = processId;
            }

            /// <summary>Holds the name of the process being tracked on the context.</summary>
            public string ProcessId { get; private set; }
            
            /// <summary>The current function/item/object being worked on.</summary>
            public string CurrentFunctionId { get; set; }

            /// <summary>Holds a stack of the previous function/item/object names.</summary>
            private Stack<string> functionStack = new Stack<string>();

            /// <summary>Holds the data items/values used in the current function/item.</summary>
            private ConcurrentDictionary<string, Func<object>> dataValues = new ConcurrentDictionary<string, Func<object>>();

            /// <summary>Pushes the current function on to the function stack.</summary>
            public void PushFunction()
            {
                // The value pushed is the function being left, so PopFunction restores it; a pop
                // without a matching push throws because the stack is empty.
                functionStack.Push(CurrentFunctionId);
            }

            /// <summary>Sets the current function to be the one just popped off the function stack.</summary>
            public void PopFunction()
            {
                CurrentFunctionId = functionStack.Pop();
            }

            /// <summary>Adds a data item to/updates an existing data item on the function/item.</summary>
            /// <param name="id">The id/name of the data item.</param>
            /// <param name="getData">The value the data item holds.</param>
            public void AddOrUpdateDataValue(string id, Func<object> getData)
            {
                // Stores the getter rather than its result, so each lookup reads the value as it
                // is at that moment; a later log for the same id replaces the getter.
                dataValues.AddOrUpdate(id, getData, (key, value) => getData);
            }

            /// <summary>Attempts to return the value of a data item held by the current function/item.</summary>
            /// <param name="id">The id/name of the data item.</param>
            /// <param name="dataValue">The returned value.</param>
            /// <returns><see langword="true"/> if the data item/value exists, or <see langword="false"/> if it does not.</returns>
            public bool TryGetDataValue(string id, out object dataValue)
            {
                if (dataValues.TryGetValue(id, out Func<object> value))
                {
                    // A stored null getter still counts as found, with a null value.
                    dataValue = value == null ? null : value.Invoke();
                    return true;
                }
                else
                {
                    dataValue = null;
                    return false;
                }
            }
        }

        #region Private Properties

        /// <summary>
        /// Represents a gate that is opened when the process is resumed (i.e. nothing is paused).
        /// The process is paused after calling <see cref="Pause"/> or until <see cref="Resume"/> is called.
        /// </summary>
        private ManualResetEvent processBlock = new ManualResetEvent(true);

        /// <summary>Holds the debugger trace log target configuration name.</summary>
        private const string TraceLogTargetName = "debugTraceLog";

        /// <summary>Holds the debugger current function log target configuration name.</summary>
        private const string CurrentFunctionLogTargetName = "debugCurrentFunctionLog";

        /// <summary>Holds the layout used for the debugger log targets.</summary>
        private const string LogLayout = "${message}";

        /// <summary>The compiled project instance to debug.</summary>
        private CompiledProject compiledProject;

        /// <summary>The task holding the execution of the process to debug.</summary>
        private Task processTask;

        /// <summary>The task holding the future execution of a task to continue once the process task is completed, this is in its own task as it is operated/controlled outside of the process task.</summary>
        private Task continueWithTask;

        /// <summary>The cancellation token applied to the process task and tokens passed into the plugins that can check for cancellation.</summary>
        private CancellationTokenSource cancellationSource;

        /// <summary>Gets the id of the process currently being executed.</summary>
        private string CurrentProcessId => CurrentContext == null ? string.Empty : CurrentContext.ProcessId;

        /// <summary>Gets the context of the process currently being executed, or the main context if no process is on the stack.</summary>
        private ProcessCallContext CurrentContext => processCallStack.Any() ? processCallStack.Peek() : mainContext;

        #endregion Private Properties

        /// <summary>Holds a stack of each context (i.e. a collection of data items) for each process executed (i.e. sub-processes).</summary>
        /// <remarks>
        /// A process is executed using a context to track the data items and the current function being worked on.
        /// When a process is started/called, a context is created and stored on the stack of contexts held by the debugger.
        /// </remarks>
        private Stack<ProcessCallContext> processCallStack = new Stack<ProcessCallContext>();

        /// <summary>Indicates if the process should be stopped on the next process item/function call.</summary>
        private bool breakOnNextCommand = false;

        /// <summary>Indicates if the process should be stopped on the next process item/function call in another process.</summary>
        private bool allowBreakInOtherProcess = false;

        /// <summary>Indicates if an exception has been thrown by the debugger, to therefore return the debugger stop reason as an exception.</summary>
        private bool exceptionThrown = false;

        /// <summary>The context for the main process that is being debugged.</summary>
        private ProcessCallContext mainContext = null;

        /// <summary>The previous location of the debugger to track if a function has moved on to another function.</summary>
        /// <remarks>
        /// This is used to track if the StepOver or StepInto functions should stop on the new or old function.
        /// </remarks>
        private ProcessCallContext previousContext = null;

        /// <summary>Holds the location to resume execution for the debugger.</summary>
        /// <remarks>
        /// This is used to track if the current function being operated on is below the breakpoint, so the breakpoint is ignored and there is not a resume breakpoint loop.
        /// </remarks>
        private string resumeLocation = "";

        /// <summary>Holds the set of processes that are bound to the current function log target.</summary>
        /// <remarks>Used for tracking if a process needs to be bound to the current function log target.</remarks>
        private HashSet<string> functionsBoundToCurrentFunctionLogTarget = new HashSet<string>();

        /// <summary>Holds the current function log using the configured debugger log target defined by <code>CurrentFunctionLogTargetName</code>.</summary>
        private List<string> currentFunctionLog = new List<string>();

        /// <summary>Gets the current function log collected during the current function execution.</summary>
        public IReadOnlyList<string> CurrentFunctionLog { get { return currentFunctionLog; } }

        /// <summary>Holds the debug statistics per process function being executed.</summary>
        private ConcurrentDictionary<string, DebugStatistics> debugStatistics = new ConcurrentDictionary<string, DebugStatistics>();

        #region Constructors

        /// <summary>Initializes an instance of the Debugger class and binds the process loggers to write to the trace log target.</summary>
        /// <param name="compiledProject">The compiled project instance to debug.</param>
        public Debugger(CompiledProject compiledProject)
        {
            // Breakpoints need no change notification, while logpoints must bind and unbind
            // loggers as they are added or removed, hence the observable bag for them only.
            Breakpoints = new ConcurrentBag<string>();
            Logpoints = new ConcurrentObservableBag<string>();
            Logpoints.CollectionChanged += Logpoints_CollectionChanged;
            this.compiledProject = compiledProject;
            // Every process context created from now on reports its events to context_Log, which
            // is where breaking, stepping and statistics happen.
            compiledProject.ContextManager.ProcessContextCreated += ContextManager_ProcessContextCreated;
            // The trace target forwards each message to the TraceLog event, if any handler is
            // attached at the time the message is written.
            LogManager.Instance.InitializeLogTarget(TraceLogTargetName, (text) => { if (TraceLog != null) TraceLog(this, text); }, LogLayout, false);
            // Messages for the current function are collected in a list that is cleared each time
            // a new descriptor starts, so it only ever holds the current function's log.
            LogManager.Instance.InitializeLogTarget(CurrentFunctionLogTargetName, (text) => { currentFunctionLog.Add(text); }, LogLayout, true);
        }

        #endregion Constructors

        #region Events

        /// <summary>Occurs when the debugger has stopped, i.e. due to a breakpoint, exception, etc. or the end of execution.</summary>
        /// <remarks>Use this to figure out why the debugger has stopped and is paused.</remarks>
        public event StoppedDelegate Stopped;

        /// <summary>Occurs when the debugger has started execution.</summary>
        public event StartedDelegate Started;

        /// <summary>Occurs when a log message is to be written.</summary>
        public event TraceLogDelegate TraceLog;

        #endregion Events

        #region Public properties

        /// <summary>Gets or sets the list of process function/item breakpoints for the debugger to use on execution.</summary>
        public ConcurrentBag<string> Breakpoints { get; private set; }

        /// <summary>Gets or sets the list of process function/item logpoints for the debugger to use on execution.</summary>
        public ConcurrentObservableBag<string> Logpoints { get; private set; }

        /// <summary>Removes all breakpoints (set on the process functions) of the debugger.</summary>
        public void RemoveAllBreakpoints() => Breakpoints = new ConcurrentBag<string>();

        /// <summary>Removes all logpoints (set on the process functions) of the debugger.</summary>
        public void RemoveAllLogpoints()
        {
            // Bindings are removed one by one before the bag is replaced, because replacing the
            // bag raises no Remove notifications.
            foreach (var logpoint in Logpoints)
                LogManager.Instance.RemoveLoggerBinding("plugin_" + logpoint, TraceLogTargetName);
            Logpoints = new ConcurrentObservableBag<string>();
            // The handler must be attached again to the new bag, or later logpoints would never be
            // bound to the trace target.
            Logpoints.CollectionChanged += Logpoints_CollectionChanged;
        }

        /// <summary>Gets if the debugger has been started.</summary>
        public bool HasStarted => processTask != null;

        /// <summary>Gets if the debugger is executing the process.</summary>
        public bool IsRunning => HasStarted && !IsFinished && !IsPaused;

        /// <summary>Gets if the debugger is stopping.</summary>
        public bool IsStopping { get; private set; } = false;

        /// <summary>Gets if the debugger is paused due to meeting a breakpoint or a stepping statement.</summary>
        public bool IsPaused { get; private set; } = false;

        /// <summary>Gets or sets the reason that the debugger stopped.</summary>
        public StopReason? ReasonStopped { get; private set; } = null;

        /// <summary>Gets if the process being executed has completed, been cancelled or stopped due to an exception.</summary>
        public bool IsFinished => HasStarted && (processTask.Status == TaskStatus.Canceled || processTask.Status == TaskStatus.Faulted || processTask.Status == TaskStatus.RanToCompletion);

        /// <summary>Gets or sets the exception thrown during the executing of the process.</summary>
        public AggregateException Exception { get; private set; } = null;

        /// <summary>Gets the collected performance/usage statistics of each function.</summary>
        public DebugStatistics[] Statistics { get { return debugStatistics.Values.ToArray(); } }

        /// <summary>Gets the current function/item location of the debugger.</summary>
        public string CurrentLocation
        {
            get => CurrentContext == null ? string.Empty : CurrentContext.CurrentFunctionId;
            // Writes to the main context when no process is on the stack; if that context is null
            // as well, this throws.
            private set => CurrentContext.CurrentFunctionId = value;
        }

        #endregion Public properties

        #region Public Methods

        /// <summary>Starts the debugger with the specified parameters.</summary>
        /// <param name="processId">The id of the process to execute.</param>
        /// <param name="parameters">The input parameters to send to the <code>processId</code>.</param>
        /// <remarks>
        /// The debugger will execution the process in a separate task; the debugger <code>Stopped</code> event will be invoked
        /// once the process has completed, or the debugger has been paused (using <code>Pause</code> or breaking at a breakpoint).
        /// </remarks>
        public void Start(string processId, IDictionary<string, object> parameters = null)
        {
            // A second Start cancels the previous run and waits for it to finish before the new
            // one begins.
            if (HasStarted)
            {
                Stop();
                continueWithTask.Wait();
            }

            ClearDebugStatistics();

            exceptionThrown = false;
            Exception = null;
            ReasonStopped = null;
            ClearContext();
            // Adds another handler on every Start; it marks faulted tasks as observed so they are
            // not escalated at finalization.
            TaskScheduler.UnobservedTaskException += (x, y) => y.SetObserved();

            cancellationSource = new CancellationTokenSource();

            // Execute the processor in a task; tasks are used as it is better than running the process synchronously (prevents control and freezing issues).
            processTask = new Task(() =>
            {
                // Notify that the debugger has started executing the process.
                OnStart();
                //  Execute the process with the parameters.
                compiledProject.ExecuteMethod(processId).Invoke(parameters);
            }, cancellationSource.Token, TaskCreationOptions.LongRunning);

            // Call the OnProcessTaskCompleted method to notify/invoke the Stopped event when the process completes.
            continueWithTask = processTask.ContinueWith(OnProcessTaskCompleted);

            processTask.Start();
        }

        /// <summary>Causes execution to break on the next process command, used to pause the debugger prior to the end of the process.</summary>
        public void Pause()
        {
            Trace.Assert(IsRunning, "Cannot pause, the debugger is not running.");
            breakOnNextCommand = true;
            // Allowing a break in another process lets a pause take effect wherever the next
            // descriptor starts, not just in the function that was current.
            allowBreakInOtherProcess = true;
        }

        /// <summary>Stops the debugger from executing, so the process is terminated.</summary>
        /// <param name="waitForProcessEnd">If <see langword="true"/> the debugger will wait for the task holding the process to complete before returning; this may cause the debugger to hang if the process has not completed or has not been paused.</param>
        public void Stop(bool waitForProcessEnd = false)
        {
            if (!HasStarted)
                return;

            if (!IsFinished)
            {
                // Cancelling alone does not end a paused process; it is blocked on processBlock,
                // so it has to be resumed to reach the cancellation check.
                cancellationSource.Cancel();
                //  Notify the debugger is stopping execution (the process needs to be resumed to actually stop it).
                IsStopping = true;

                if (IsPaused)
                    Resume();

                if (waitForProcessEnd)
                    continueWithTask.Wait();
            }
        }

        /// <summary>Resumes the debugger process; if the debugger has been paused it will continue execution until stopped again or has completed.</summary>
        public void Resume() => Continue();

        /// <summary>Resumes the debugger and sets it to break on the next process item, not function; if the debugger has been paused it will continue execution.</summary>
        public void StepOver() => Continue(breakOnNextCommand: true);

        /// <summary>Resumes the debugger and sets it to break on the next process item even in another function; if the debugger has been paused it will continue execution.</summary>
        public void StepInto() => Continue(breakOnNextCommand: true, allowBreakInOtherProcess: true);

        #endregion Public Methods

        #region Private Methods

        /// <summary>Binds or unbinds the logpoint functions to the trace log target when logpoints are added or removed.</summary>
        private void Logpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var logpoint in e.NewItems)
                    LogManager.Instance.BindLogger("plugin_" + logpoint, TraceLogTargetName, LogLevel.Debug);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var logpoint in e.OldItems)
                    LogManager.Instance.RemoveLoggerBinding("plugin_" + logpoint, TraceLogTargetName);
            }
        }

        /// <summary>Resumes the debugger process; if the debugger has been paused it will continue execution, and can be set to pause on the next process item.</summary>
        /// <param name="breakOnNextCommand">Should the next process function/item cause the process to pause.</param>
        private void Continue(bool breakOnNextCommand = false, bool allowBreakInOtherProcess = false)
        {
            Trace.Assert(HasStarted, "Cannot resume, the debugger has not started the process.");
            Trace.Assert(!IsFinished, "Cannot resume, the process has already completed.");

            ReasonStopped = null;
            IsPaused = false;
            this.breakOnNextCommand = breakOnNextCommand;
            this.allowBreakInOtherProcess = allowBreakInOtherProcess;
            // The location at resume is recorded so EndProcess can tell whether stepping has left
            // the process it was in.
            resumeLocation = CurrentLocation;

            // Opening the gate releases the thread blocked in StopAndWaitForResume.
            processBlock.Set();
        }

        /// <summary>Gets the complex value of a data item using a specified path.</summary>
        /// <param name="id">The name of the data item containing the complex value.</param>
        /// <param name="path">The collection of complex values/properties to travel through to return the final value.</param>
        /// <param name="debugValue">The debug value for the value found using the path (i.e. the value of the last item in path array).</param>
        /// <returns><code>true</code> if the data item exists; otherwise, <code>false</code>.</returns>
        public bool TryGetValue(string id, Queue<string> path, out DebugValue debugValue)
        {
            // Fetch the complex value from the data item.
            if (TryGetDataValue(id, out object dataValue))
            {
                // Travel down the queue (first in, first out) until the path no longer references child complex properties.
                while (path.Any())
                {
                    // Fetch the child property name.
                    var currentPath = path.Dequeue();

                    // Lists are addressed by one-based names such as "Item3", which maps to index
                    // 2, matching the names ComplexDebugValue produces.
                    if (dataValue is IList)
                    {
                        // If the value is a collection; get the item/property value using the name, which will be formatted as Item1 or Item2 and so on.
                        var itemIndex = int.Parse(currentPath.Replace("Item", "")) - 1;
                        dataValue = (dataValue as IList)[itemIndex];
                    }
                    else
                    {
                        // If the value is an object; get the property value using the name.
                        var property = dataValue.GetType().GetProperty(currentPath);
                        // Property names are looked up on the runtime type, so members of a
                        // derived type can be reached as well.
                        if (property == null)
                            throw new Exception(string.Format("Property {0} not found.", currentPath));
                        dataValue = property.GetValue(dataValue);
                    }
                }
                // Convert the value to a debug value type; either simple or complex.
                debugValue = DebugValue.Create(id, dataValue);

                return true;
            }
            else
            {
                debugValue = null;
                return false;
            }
        }        

        /// <summary>Gets the current value of a data item or property of a data item.</summary>
        /// <param name="id">The name of the data item or data item with a property reference (e.g. Item1_JSON.MyProperty).</param>
        /// <param name="debugValue">The returned debug value.</param>
        /// <returns><code>true</code> if the data item or resolved property was found; otherwise, <code>false</code>.</returns>
        public bool TryGetValue(string id, out DebugValue debugValue)
        {
            if (TryGetDataValue(id, out object dataValue))
            {
                debugValue = DebugValue.Create(id, dataValue);
                return true;
            }
            else
            {
                debugValue = null;
                return false;
            }
        }

        /// <summary>Gets the current value of a data item.</summary>
        /// <param name="id">The name of the data item.</param>
        /// <param name="dataValue">The returned value.</param>
        /// <returns><code>true</code> if the data item or resolved property was found; otherwise, <code>false</code>.</returns>
        private bool TryGetDataValue(string id, out object dataValue)
        {
            if (processCallStack.Any())
            {
                // Loop through the call stack of context as data items could refer to each other, e.g. (Item 1 could refer to Item 2 in the process called).
                foreach (var context in processCallStack)
                {
                    // Try to get the value from the previous context(s).
                    if (context.TryGetDataValue(id, out dataValue))
                    {
                        return true;
                    }
                }
                // If the item is not found, return null.
                dataValue = null;
                return false;
            }
            else
            {
                if (mainContext != null)
                    return mainContext.TryGetDataValue(id, out dataValue);
                else
                {
                    dataValue = null;
                    return false;
                }
            }
        }

        /// <summary>Handles the escape or debug break of process execution when a process, function or data item is recieved during execution.</summary>
        /// <param name="logType">The type of log that has occurred.</param>
        /// <param name="id">The id of the log item (e.g. data value name or function name).</param>
        /// <param name="getData">The method to run to get the data value of the data item being logged.</param>
        private void context_Log(ProcessLogType logType, string id, Func<object> getData)
        {
            // Throw an exception if the process task has been requested to be cancelled; this will cancel the process, i.e. stop executing.
            cancellationSource.Token.ThrowIfCancellationRequested();

            // The getter is stored before the switch, so for an Exception log the thrown exception
            // is also recorded under the id.
            if (getData != null && CurrentContext != null)
                // Add (or update) the data value.
                CurrentContext.AddOrUpdateDataValue(id, getData);

            // End statistics run before the event is handled and start statistics after it, so
            // time spent paused at a breakpoint is counted in the step that starts after the
            // pause, not in the previous one.
            UpdateDebugEndStatistics(logType, id);

            switch (logType)
            {
                // Each time a process is started push a new records onto the context stack to indicate the start of a process call.
                case ProcessLogType.StartProcess:
                    // The context name is the id from the StartProcess log.
                    processCallStack.Push(new ProcessCallContext(id));
                    // The first context is the main one.
                    if (processCallStack.Count == 1)
                        mainContext = CurrentContext;
                    break;

                // Each time a process has ended pop the last context off the stack.
                case ProcessLogType.EndProcess:
                    processCallStack.Pop();
                    // resumeLocation holds a function id, compared here against process ids; when
                    // no remaining process matches, a pending step may break in whatever process
                    // runs next, so stepping out of a sub-process still stops.
                    var resumeIsOutsideProcess = !processCallStack.Any(c => c.ProcessId == resumeLocation);
                    if (breakOnNextCommand && resumeIsOutsideProcess)
                        allowBreakInOtherProcess = true;

                    // If no processes are on the stack/nothing is running and an exception has not occurred (i.e. no pauses have occurred) then stop the debugger and note the end was reached.
                    if (processCallStack.Count == 0 && !exceptionThrown)
                        //  Stop until a stop/continue command is called to complete the execution of the task.
                        StopAndWaitForResume(StopReason.ProcessEndReached);
                    break;

                // Each time a function is called, push the function onto the stack to keep track of the currently executing function.
                case ProcessLogType.EnterFunction:
                    CurrentContext.PushFunction();
                    break;

                // Each time a function has ended, pop the function off the stack to point to the last function.
                case ProcessLogType.ExitFunction:
                    CurrentContext.PopFunction();
                    break;

                // Each time a process item/function is called, check to see if a breakpoint has been set; if so pause execution.
                case ProcessLogType.DescriptorStarted:
                    // Record the new function of the task.
                    CurrentLocation = id;
                    // Cleared before the function's plugin logs anything, so CurrentFunctionLog
                    // only shows output of the step now starting.
                    currentFunctionLog.Clear();
                    // Bind each function to the current function log target to collect/filter the function log.
                    if (!functionsBoundToCurrentFunctionLogTarget.Contains(CurrentLocation))
                    {
                        LogManager.Instance.BindLogger("plugin_" + CurrentLocation, CurrentFunctionLogTargetName, LogLevel.Debug);
                        functionsBoundToCurrentFunctionLogTarget.Add(CurrentLocation);
                    }

                    // If the function is a breakpoint, save the current previous function and stop the debugger.
                    if (Breakpoints.Contains(id))
                    {
                        // Remembering the context where it stopped lets a later step over compare
                        // against it and stay within the same process.
                        previousContext = CurrentContext;
                        StopAndWaitForResume(StopReason.BreakpointReached);
                    }
                    // If the break on the next command is set and either in the same function or breaking in another function is allowed, break on the next command.
                    else if (breakOnNextCommand)
                    {
                        // If the functions being executed are the same or allowing break in another function, then stop on next process item/command.
                        if (previousContext == CurrentContext || allowBreakInOtherProcess)
                        {
                            previousContext = CurrentContext;
                            StopAndWaitForResume(StopReason.StoppedByUser);
                        }
                    }
                    break;

                // If an exception has been thrown, save the exception to report back to the debugger caller/user.
                case ProcessLogType.Exception:
                    exceptionThrown = true;
                    // Assumes the getter returns an Exception; anything else gives an
                    // AggregateException wrapping a null inner exception.
                    Exception = new AggregateException(getData.Invoke() as Exception);
                    //  Stop until a stop command is called to complete the execution of the task.
                    if (CurrentContext == mainContext)
                        StopAndWaitForResume(StopReason.Exception);
                    break;
            }

            UpdateDebugStartStatistics(logType, id);
        }

        /// <summary>Clears the performance statistics collected from execution.</summary>
        private void ClearDebugStatistics()
        {
            debugStatistics.Clear();
        }

        private void UpdateDebugStartStatistics(ProcessLogType logType, string location)
        {
            switch (logType)
            {
                case ProcessLogType.DescriptorStarted:
                    GetStatisticsForLocation(location).UpdateStartStatistics();
                    break;
            }
        }

        private void UpdateDebugEndStatistics(ProcessLogType logType, string location)
        {
            switch (logType)
            {
                case ProcessLogType.DescriptorEnded:
                    GetStatisticsForLocation(location).UpdateEndStatistics();
                    break;
            }
        }
        /// <summary>Gets the debug statistics object for a specified process activity/function.</summary>
        /// <param name="location">The location/name of the process activity/function to get the statistics object for.</param>
        /// <returns></returns>
        private DebugStatistics GetStatisticsForLocation(string location)
        {
            // Statistics are keyed by location, so repeated runs of a step add to the same timing
            // record.
            return debugStatistics.GetOrAdd(location, (key) => new DebugStatistics(key));
        }


        /// <summary>Pauses the process execution until Resume is called.</summary>
        /// <param name="reason">The reason that the process has paused.</param>
        private void StopAndWaitForResume(StopReason reason)
        {
            // The gate is closed before Stopped is raised, so a handler that resumes right away
            // cannot have its Set undone by this Reset.
            processBlock.Reset();

            IsPaused = true;
            // Pending step requests are cleared so a stop is not followed by another break that
            // nobody asked for.
            breakOnNextCommand = false;
            allowBreakInOtherProcess = false;
            OnStop(reason);

            // Blocks the process thread until Continue or Stop opens the gate.
            processBlock.WaitOne();
            IsPaused = false;

            //  Throw an exception if the process task has been requested to be cancelled; this will cancel the process, i.e. stop executing.
            cancellationSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>Provides a call back for when a task has been completed.</summary>
        /// <param name="previousTask">The previous processing task.</param>
        private void OnProcessTaskCompleted(Task previousTask)
        {
            // Clears step requests so none carry over into the next Start.
            breakOnNextCommand = false;
            allowBreakInOtherProcess = false;

            if (previousTask != null)
            {
                // If the task has ran to completion then the process has ended, so stop the debugger.
                if (previousTask.Status == TaskStatus.RanToCompletion)
                {
                    // The call stack is discarded only for finished tasks; for the Unknown case it
                    // is kept as it stands.
                    ClearContext();
                    OnStop(StopReason.ProcessExited);
                }
                // If the task has been cancelled via cancellationtoken, then the process was interrupted, so stop the debugger.
                else if (previousTask.Status == TaskStatus.Canceled)
                {
                    ClearContext();
                    OnStop(StopReason.StoppedByUser);
                }
                // If the task has been faulted then the process has stopped due to an exception, so stop the debugger.
                else if (previousTask.Status == TaskStatus.Faulted)
                {
                    ClearContext();
                    OnStop(StopReason.Exception);
                }
                // Otherwise the process stopped but was not exited and was not stopped by the user through a breakpoint, so stop the debugger.
                else
                    OnStop(StopReason.Unknown);
            }
        }

        /// <summary>Invokes the Stop event.</summary>
        /// <param name="reason">The reason the debugger stopped.</param>
        private void OnStop(StopReason reason)
        {
            IsStopping = false;
            ReasonStopped = reason;
            var stopped = Stopped;
            if (stopped != null)
                foreach (StoppedDelegate handler in stopped.GetInvocationList())
                    handler.BeginInvoke(this, reason, (x) => { handler.EndInvoke(x); }, null);
        }

        /// <summary>Invokes the Started event.</summary>
        private void OnStart()
        {
            var started = Started;
            if (started != null)
                foreach (StartedDelegate handler in started.GetInvocationList())
                    handler.BeginInvoke(this, (x) => { handler.EndInvoke(x); }, null);
        }

        /// <summary>Clears the debugging collections.</summary>
        private void ClearContext()
        {
            processCallStack.Clear();
            mainContext = null;
        }

        #endregion Private Methods

        /// <summary>Hook the process context to allow logging of processes, functions and data items.</summary>
        /// <param name="newProcessContext"></param>
        private void ContextManager_ProcessContextCreated(IProcessContext newProcessContext)
        {
            newProcessContext.LogEvent += context_Log;
        }

        public void Dispose()
        {
            // Waits for the process to finish before the log targets it writes to are removed.
            Stop(true);
            var logManager = LogManager.Instance;
            logManager.RemoveLogTarget(TraceLogTargetName);
            logManager.RemoveLogTarget(CurrentFunctionLogTargetName);
            compiledProject.ContextManager.ProcessContextCreated -= ContextManager_ProcessContextCreated;
            processBlock.Dispose();
        }
    }
    [Serializable]
    public class DebugStatistics
    {
        /// <summary>
        /// A stack pairs each end with the latest unmatched start, so nested or recursive runs of
        /// the same location are timed separately.
        /// </summary>
        private Stack<DateTime> startTimes;
        private IList<TimeSpan> executionTimes; 

        /// <summary>Gets or sets the location of the performance statistics.</summary>
        public string Location { get; private set; }

        /// <summary>Gets the total number of executions.</summary>
        public int NumberOfExecutions { get { return executionTimes.Count; } }

        /// <summary>Gets the total execution time.</summary>
        public TimeSpan TotalExecutionTime
        {
            get
            {
                return executionTimes.Any() ?
                        new TimeSpan(executionTimes.Sum(time => time.Ticks)) :
                        TimeSpan.Zero;
            }
        }
        /// <summary>Gets the average execution time.</summary>
        public TimeSpan AverageExecutionTime
        {
            get
            {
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

        public void UpdateStartStatistics()
        {
            startTimes.Push(DateTime.Now);
        }

        public void UpdateEndStatistics()
        {
            if (!startTimes.Any())
                throw new Exception("No start times have been registered.");

            var startTime = startTimes.Pop();
            // Uses local wall-clock time, so a clock change during a step alters its measured
            // duration.
            executionTimes.Add(DateTime.Now.Subtract(startTime));
        }
    }
}
