/*
 * Drives one debug session over a running process and any processes it calls, turning the log
 * events those processes raise into call-stack tracking, breakpoints, stepping, tracing and
 * per-function statistics. Each process context passed to AcceptProcessContext feeds its events
 * into ProcessContext_ProcessLogOccurred, which keeps a stack of ProcessCallContext frames, one
 * per started process, and may block the raising thread in PauseAndWaitForResume. The controlling
 * side calls Pause, Resume, StepOver, StepInto or Stop, and these set the stepping flags and
 * release the wait handle. When the last frame ends, FinalizeThread raises Finished and Stopped,
 * waiting first for the owned task if there is one.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Json;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Interfaces.Async;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

namespace Lanmeno.IxnoTo.Api.Debug
{
    public sealed class ProcessThread : IProcessThreadInfo
    {
        /// <summary>
        /// Counter shared by every instance and guarded by threadIdLock, so ids are unique within
        /// the process and start at 1.
        /// </summary>
        private static int nextThreadId = 1;
        private static readonly object threadIdLock = new();

        private readonly CancellationTokenSource cancellationTokenSource = new();
        /// <summary>
        /// Reset when a pause begins and set by Continue, which releases the thread blocked inside
        /// PauseAndWaitForResume.
        /// </summary>
        private readonly ManualResetEvent pauseWaitHandle = new(false);
        /// <summary>
        /// Set after Stopped is raised, so Stop(waitForStop: true) returns only once the thread has
        /// finished.
        /// </summary>
        private readonly ManualResetEvent stoppedWaitHandle = new(false);
        /// <summary>
        /// One frame per running process; the top is the most recently started process, and
        /// enumeration runs from the top down.
        /// </summary>
        private readonly ConcurrentStack<ProcessCallContext> processCallStack = new();
        /// <summary>
        /// Function id that was current when execution last resumed, used by
        /// IsResumeProcessOutOfScope.
        /// </summary>
        private string resumeLocation = "";
        /// <summary>
        /// Holds only the messages of the current statement, because StatementStart clears it.
        /// </summary>
        private readonly List<string> currentFunctionLog = new();
        private readonly IReadOnlyCollection<string> breakpoints;
        private readonly IReadOnlyCollection<string> logpoints;
        /// <summary>
        /// Null for a thread without an owned task; IsPrimaryThread and FinalizeThread both branch
        /// on this.
        /// </summary>
        private readonly Task<ProcessOutcome>? task;
        private bool hasUncaughtException;
        private bool breakOnNextFunction;
        private bool allowBreakInOtherProcess;
        /// <summary>
        /// Frame of the first process started, used to decide whether an exception is uncaught.
        /// </summary>
        private ProcessCallContext? rootContext;
        /// <summary>
        /// Frame that was current at the last pause; StepOver only pauses again in this same frame
        /// unless another process is allowed.
        /// </summary>
        private ProcessCallContext? previousContext;
        private bool canStepOverToEndOfFunction;

        private readonly ConcurrentDictionary<string, DebugStatistics> debugStatistics = new();

        static ProcessThread()
        {
            // Marks every unobserved task exception as observed, for the whole application and not
            // only for this class.
            TaskScheduler.UnobservedTaskException += (_, e) => e.SetObserved();
        }

        /// <summary>
        /// Used only to serialize the result passed with Finished, written indented with relaxed
        /// escaping.
        /// </summary>
        private static readonly JsonSerializerOptions jsonSerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        }.WithStringEnumConverter();

        #region Public Properties

        public int Id { get; }
        public string ExecutionId { get; }
        public string? MainProcessId { get; private set; }

        public ProcessPauseReason? PauseReason { get; private set; }

        /// <summary>
        /// Starts true and only becomes false when the first process starts.
        /// </summary>
        public bool IsStopped { get; private set; } = true;
        public bool HasStarted { get; private set; }
        public bool IsRunning => !IsStopped && !IsPaused;
        public bool IsStopping { get; private set; }
        public bool IsPaused { get; private set; }
        public bool DidFinish { get; private set; }

        /// <summary>
        /// One entry for each function id that has reached StatementStart or StatementEnd.
        /// </summary>
        public IEnumerable<DebugStatistics> Statistics => debugStatistics.Values;

        public string CurrentFunctionId
        {
            // Null while the call stack is empty; the setter needs a frame on the stack.
            get => CurrentContext?.CurrentFunctionId;
            private set => CurrentContext.CurrentFunctionId = value;
        }

        public IEnumerable<string> ActiveFunctionIds => processCallStack.Select(i => i.CurrentFunctionId);
        public string? StepOverFunctionEndLocation { get; private set; }

        public IEnumerable<CallStackItem> CallStackItems => processCallStack.Select(c => new CallStackItem(c.ProcessId!, c.UniqueId));

        #endregion

        #region Internal properties

        internal Task<ProcessOutcome> Task
        {
            init => task = value;
        }

        internal CancellationTokenSource CancellationTokenSource
        {
            // Replaces the default source; a null value throws.
            init => cancellationTokenSource = value ?? throw new ArgumentNullException(nameof(CancellationTokenSource));
        }

        /// <summary>
        /// Chooses between HandleBreakpointsWithPausing and HandleBreakpointsWithNoPausing for each
        /// log event.
        /// </summary>
        public bool SupportsPausing { get; internal set; }
        public bool UserInitiated { get; init; }

        #endregion

        #region Public Events

        public event EventHandler? Started;
        public event EventHandler? Stopped;
        public event EventHandler? Paused;
        public event EventHandler? Resumed;
        public event EventHandler<FinishedEventArgs>? Finished;
        public event EventHandler<UncaughtExceptionEventArgs>? UncaughtException;
        public event EventHandler? NextStatement;
        public event EventHandler<TraceLogEventArgs>? TraceLog;

        #endregion

        internal ProcessThread(string executionId,
                      IReadOnlyCollection<string> breakpoints,
                      IReadOnlyCollection<string> logpoints)
        {
            lock (threadIdLock)
                Id = nextThreadId++;

            ExecutionId = executionId;
            this.breakpoints = breakpoints;
            this.logpoints = logpoints;
        }

        private ProcessCallContext? CurrentContext => processCallStack.TryPeek(out var context) ? context : null;

        public void Pause()
        {
            // Both flags are set, so the next StatementStart in any frame pauses with
            // RequestedByUser.
            breakOnNextFunction = true;
            allowBreakInOtherProcess = true;
        }

        public void Stop(bool waitForStop = false)
        {
            if (IsStopped)
                return;

            // Cancelling first means a paused thread, once released, throws from
            // ThrowIfCancellationRequested in PauseAndWaitForResume.
            cancellationTokenSource.Cancel();
            IsStopping = true;

            // A paused thread would otherwise block for good and never reach its cancellation
            // check.
            if (IsPaused)
                Resume();

            if (waitForStop)
                stoppedWaitHandle.WaitOne();
        }

        public void Resume() => Continue();
        /// <summary>
        /// Only breakOnNextFunction is set, so the next statement pauses only in the frame of the
        /// last pause.
        /// </summary>
        public void StepOver() => Continue(breakOnNextFunction: true);
        /// <summary>
        /// Also allows another process, so a statement inside a called process pauses as well.
        /// </summary>
        public void StepInto() => Continue(breakOnNextFunction: true, allowBreakInOtherProcess: true);

        public bool ContainsValue(string id) => CurrentContext.ContainsDataValue(id);

        /// <summary>
        /// The existence check is made now, against the current frame, while the returned
        /// DebugValue reads the value lazily.
        /// </summary>
        public bool TryGetValue(string id, IEnumerable<string> path, out DebugValue debugValue)
        {
            if (!ContainsValue(id))
            {
                debugValue = default!;
                return false;
            }

            debugValue = DebugValue.Create(id, () =>
            {
                // CurrentContext is read when the factory runs, so the value comes from whichever
                // frame is on top at that time.
                var value = CurrentContext.GetDataValue(id);
                foreach (var propertyName in path)
                {
                    // List segments are named like "Item3", a 1-based position, so "Item3" reads
                    // list[2].
                    if (value is IList list)
                    {
                        var index = int.Parse(propertyName.Replace("Item", "")) - 1;
                        value = list[index];
                    }
                    else
                    {
                        var type = value!.GetType();
                        // Dictionary segments use the same "ItemN" form and select the Nth entry
                        // in enumeration order as a KeyValuePair.
                        if (IsDictionaryType(type))
                        {
                            var index = int.Parse(propertyName.Replace("Item", "")) - 1;

                            // Cast the dictionary instance to IEnumerable<TSource> (get type via the IDictionary<TKey, TValue> interface and KeyValuePair<TKey, TValue>)...
                            Type genericTypeArgumentKey = type.GetGenericArguments()[0];
                            // Key and value types are taken from the object's own first two
                            // generic arguments.
                            Type genericTypeArgumentValue = type.GetGenericArguments()[1];
                            Type keyValuePairType = typeof(KeyValuePair<,>).MakeGenericType(genericTypeArgumentKey, genericTypeArgumentValue);

                            // Get the IEnumerable<TSource> interface form...
                            var enumerableInterfaceGenericType = typeof(Enumerable).GetMember("ElementAt")
                                .OfType<MethodInfo>()
                                .First().GetGenericArguments()[0];
                            // Builds the (IEnumerable<T>, int) signature needed to find the right
                            // ElementAt overload through reflection.
                            Type[] parameterTypes = { typeof(IEnumerable<>).MakeGenericType(enumerableInterfaceGenericType), typeof(int) };

                            // Invoke ElementAt...
                            value = typeof(Enumerable).GetMethod(nameof(Enumerable.ElementAt), parameterTypes)!
                                .MakeGenericMethod(keyValuePairType)
                                .Invoke(value, [value, index]);
                        }
                        else
                        {
                            // Any other segment is read as a public property of that name; a
                            // missing one throws.
                            PropertyInfo property = value!.GetType().GetProperty(propertyName);
                            if (property == null) throw new Exception($"Property {propertyName} not found.");

                            // Return the default if we know the result isn't available in the async function body yet...
                            var taskResultAttribute = property.GetCustomAttribute<TaskResultAttribute>();
                            // For a property marked with TaskResultAttribute, the named boolean
                            // property decides whether the result exists yet; when it is false,
                            // the default of the property type is returned and the walk ends.
                            if (taskResultAttribute != null && !((bool)value.GetType().GetProperty(taskResultAttribute.IsAvailablePropertyName).GetValue(value)))
                                return property.PropertyType.GetDefaultValue();

                            value = property.GetValue(value);
                        }
                    }
                }
                return value;
            });
            return true;
        }

        /// <summary>
        /// True when the type implements any closed form of IDictionary&lt;,&gt;.
        /// </summary>
        internal static bool IsDictionaryType(Type dictionaryType) => dictionaryType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) != null;

        internal static bool HasSerializableValue(object? value)
        {
            if (value is null)
                return false;

            // Null gives false, a type that is not complex gives true, and a complex type gives
            // true only if it has a public instance property.
            return !value.GetType().IsComplexType() || value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Any();
        }

        internal void AcceptProcessContext(IProcessContext newProcessContext)
        {
            // Every process context accepted sends its events to this same thread, which is how
            // called processes share one call stack.
            newProcessContext.ProcessLogOccurred += ProcessContext_ProcessLogOccurred;
            newProcessContext.FunctionLogMessage += ProcessContext_FunctionLogMessage;
        }

        private void ProcessContext_ProcessLogOccurred(object? sender, ProcessLogOccurredEventArgs e)
        {
            try
            {
                // If a stop was requested, the throw skips all handling but still runs the finally
                // block, so frames are popped and the thread can finalize.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Store data value for this context...
                if (e.HasData && CurrentContext is not null)
                    CurrentContext.AddOrUpdateDataValue(e.Id, e.GetData);

                // Update statistics...
                UpdateDebugEndStatistics(e.LogType, e.Id);

                // Data values are stored and end statistics updated before this switch, so a
                // StatementEnd is counted even if a later step throws.
                switch (e.LogType)
                {
                    case ProcessLogType.ProcessStart:
                        // Push a new process context...
                        processCallStack.Push(new ProcessCallContext(e.Id));

                        // Only the first process pushed becomes the main process and marks the
                        // session as started.
                        if (processCallStack.Count == 1)
                        {
                            MainProcessId = e.Id;
                            rootContext = CurrentContext;
                            HasStarted = true;
                            IsStopped = false;
                            Started?.Invoke(this, EventArgs.Empty);
                        }

                        break;

                    case ProcessLogType.SectionStart:
                        // Store the new execution path function Id in the current context ID object...
                        CurrentContext.PushFunction();
                        break;

                    case ProcessLogType.SectionEnd:
                        // Restore the parent execution path function Id...
                        CurrentContext.PopFunction();
                        break;

                    case ProcessLogType.StatementStart:
                        // Store the step ID in the current context Id object... 
                        CurrentFunctionId = e.Id;
                        NextStatement?.Invoke(this, EventArgs.Empty);
                        // Cleared after NextStatement is raised, so handlers of that event still
                        // see the previous statement's log.
                        currentFunctionLog.Clear();
                        break;

                    case ProcessLogType.ProcessException:
                        // Was the exception in the last process on the stack?...
                        if (CurrentContext == rootContext)
                        {
                            // An exception in a nested process is not reported here; in the
                            // taskless path this flag later suppresses Finished.
                            hasUncaughtException = true;
                            UncaughtException?.Invoke(this, new UncaughtExceptionEventArgs
                            {
                                ProcessId = CurrentContext.ProcessId!,
                                FunctionId = CurrentFunctionId!,
                                FunctionLog = [.. currentFunctionLog],
                                Exception = (Exception)e.GetData()!
                            });
                        }
                        break;
                }

                // Runs after the stack and function id are updated, so a pause reports the new
                // statement and frame.
                if (SupportsPausing)
                    HandleBreakpointsWithPausing(e.LogType, e.Id);
                else
                    HandleBreakpointsWithNoPausing(e.LogType, e.Id);

                // Runs after breakpoint handling, so any pause at this statement has ended before
                // its start is recorded.
                UpdateDebugStartStatistics(e.LogType, e.Id);
            }
            finally
            {
                // Pop the context off the stack when it finishes...
                if (e.LogType == ProcessLogType.ProcessEnd)
                    Trace.Assert(processCallStack.TryPop(out _), "The process call stack is empty.");

                // Have there been no more contexts then this service has completed?
                if (processCallStack.Count == 0)
                    FinalizeThread();
            }
        }

        private void HandleBreakpointsWithPausing(ProcessLogType logType, string id)
        {
            // A thread with an owned task counts as primary; only it pauses on exceptions.
            bool IsPrimaryThread() => task != null;

            switch (logType)
            {
                case ProcessLogType.ProcessEnd:
                    // Pauses at the end of a process or section only while stepping and after at
                    // least one StatementEnd since the last pause.
                    if (CanStepOverToEndOfExecutionPathOrProcess())
                        PauseAndWaitForResume(ProcessPauseReason.PauseAtEndOfLastFunction);

                    // Stepping when the resume location is no longer found below the top frame
                    // means the process that was stepped into has already ended; widening to any
                    // process lets the next statement anywhere pause.
                    if (BreakInResumeProcess())
                    {
                        // This is a step into for a RunTask where the process has launched and immediately exited...
                        this.allowBreakInOtherProcess = true;
                    }
                    break;

                case ProcessLogType.SectionEnd:
                    if (CanStepOverToEndOfExecutionPathOrProcess())
                        PauseAndWaitForResume(ProcessPauseReason.PauseAtEndOfLastFunction);

                    break;

                case ProcessLogType.ProcessException:
                    // Was the exception in the last process on the stack?...
                    canStepOverToEndOfFunction = false;
                    if (CurrentContext == rootContext && IsPrimaryThread())
                        PauseAndWaitForResume(ProcessPauseReason.Exception);
                    break;

                case ProcessLogType.StatementStart:
                    // Breakpoints pause whether or not stepping is active, and take priority over
                    // stepping.
                    if (breakpoints.Contains(id))
                    {
                        previousContext = CurrentContext;
                        PauseAndWaitForResume(ProcessPauseReason.BreakpointReached);
                    }
                    else if (breakOnNextFunction && (previousContext == CurrentContext || allowBreakInOtherProcess))
                    {
                        previousContext = CurrentContext;
                        PauseAndWaitForResume(ProcessPauseReason.RequestedByUser);
                    }
                    break;

                case ProcessLogType.StatementEnd:
                    // Records the finished statement as the place a later step-over pause reports.
                    canStepOverToEndOfFunction = true;
                    StepOverFunctionEndLocation = id;
                    break;
            }
        }

        private void HandleBreakpointsWithNoPausing(ProcessLogType logType, string id)
        {
            // In this mode nothing pauses; subscribers are only told that breakpoints and
            // logpoints on the statement are ignored.
            if (logType == ProcessLogType.StatementStart && TraceLog is not null)
            {
                if (breakpoints.Contains(id))
                    TraceLog(this, new TraceLogEventArgs { FunctionId = id, Message = "Breakpoint won't activate within a process started using a RunTask function." });
                if (logpoints.Contains(id))
                    TraceLog(this, new TraceLogEventArgs { FunctionId = id, Message = "Logpoint won't activate within a process started using a RunTask function." });
            }
        }

        private void FinalizeThread()
        {
            // Stops any pending step from pausing after the last frame has gone.
            breakOnNextFunction = false;
            allowBreakInOtherProcess = false;

            // Without an owned task the thread stops now and Finished carries no result.
            if (task is null)
            {
                IsStopping = false;
                IsStopped = true;
                if (!hasUncaughtException)
                {
                    DidFinish = true;
                    Finished?.Invoke(this, new FinishedEventArgs());
                }
                SendStoppedEvent();
            }
            else
                task.ContinueWith(t =>
                {
                    IsStopping = false;
                    IsStopped = true;

                    if (t.Status == TaskStatus.RanToCompletion && t.Result.DidSucceed(out object? result, out _))
                    {
                        DidFinish = true;
                        Finished?.Invoke(this, new FinishedEventArgs
                        {
                            Result = HasSerializableValue(result) ? JsonSerializer.Serialize(result, jsonSerializerOptions) : null
                        });
                    }

                    // Stopped is raised in both paths, including failure and cancellation.
                    SendStoppedEvent();
                });
        }

        private void ProcessContext_FunctionLogMessage(object? sender, ComponentLogMessageEventArgs e)
        {
            currentFunctionLog.Add(e.Message);

            // Trace logpoints in pausing mode...
            if (SupportsPausing && logpoints.Contains(e.ComponentId))
                TraceLog?.Invoke(this, new TraceLogEventArgs { FunctionId = e.ComponentId, Message = e.Message });
        }

        private void Continue(bool breakOnNextFunction = false, bool allowBreakInOtherProcess = false)
        {
            Trace.Assert(!IsStopped, "Cannot resume, the process/service has already completed.");

            PauseReason = null;
            IsPaused = false;
            // The flags are set before the handle is released, and PauseAndWaitForResume has
            // already cleared its own, so these values decide the next pause.
            this.breakOnNextFunction = breakOnNextFunction;
            this.allowBreakInOtherProcess = allowBreakInOtherProcess;
            // Remembered so IsResumeProcessOutOfScope can tell whether the resumed statement's
            // frame has gone.
            resumeLocation = CurrentFunctionId!;
            pauseWaitHandle.Set();

            Resumed?.Invoke(this, EventArgs.Empty);
        }

        private bool CanStepOverToEndOfExecutionPathOrProcess()
        {
            // All three conditions must hold: a StatementEnd since the last pause, an active step,
            // and either the same frame or permission to break in another process.
            return canStepOverToEndOfFunction && breakOnNextFunction && (previousContext == CurrentContext || allowBreakInOtherProcess);
        }

        private bool BreakInResumeProcess()
        {
            return breakOnNextFunction && IsResumeProcessOutOfScope();
        }

        private bool IsResumeProcessOutOfScope()
        {
            // Skip(1) leaves out the top frame; with frames [called, caller] and resumeLocation
            // "f1", this is true only when the caller's current function is not "f1".
            return processCallStack.Count > 1 && !processCallStack
                .Skip(1)
                .Any(c => c.CurrentFunctionId == resumeLocation);
        }

        private void UpdateDebugStartStatistics(ProcessLogType logType, string functionId)
        {
            // Track the functions that were run in the debug session...
            if (logType == ProcessLogType.StatementStart)
                GetStatisticsForFunction(functionId).UpdateStartStatistics();
        }

        private void UpdateDebugEndStatistics(ProcessLogType logType, string functionId)
        {
            // Track the time taken by functions run in the debug session...
            if (logType == ProcessLogType.StatementEnd)
                GetStatisticsForFunction(functionId).UpdateEndStatistics();
        }

        private DebugStatistics GetStatisticsForFunction(string functionId) => debugStatistics.GetOrAdd(functionId, key => new DebugStatistics(key));

        private void PauseAndWaitForResume(ProcessPauseReason reason)
        {
            // Reset before the Paused event so a Resume from an event handler is not lost by a
            // later reset.
            pauseWaitHandle.Reset();
            IsPaused = true;
            // Clearing the stepping flags stops the same request from pausing twice; Continue sets
            // them again.
            breakOnNextFunction = false;
            allowBreakInOtherProcess = false;
            canStepOverToEndOfFunction = false;

            OnPause(reason);
            // Blocks the thread raising the log event, and so the process itself, until Continue
            // sets the handle.
            pauseWaitHandle.WaitOne();

            IsPaused = false;
            // After a Stop, this throws out of the log handler instead of letting the process go
            // on.
            cancellationTokenSource?.Token.ThrowIfCancellationRequested();
        }

        private void OnPause(ProcessPauseReason reason)
        {
            // Set before the event so Paused handlers can read PauseReason.
            PauseReason = reason;
            Paused?.Invoke(this, EventArgs.Empty);
        }

        private void SendStoppedEvent()
        {
            Stopped?.Invoke(this, EventArgs.Empty);
            stoppedWaitHandle.Set();
        }

        /// <summary>
        /// One per started process: holds its current function id, the ids saved across sections,
        /// and lazily read data values.
        /// </summary>
        private sealed class ProcessCallContext
        {
            private readonly Stack<string> functionStack;
            private readonly ConcurrentDictionary<string, Func<object?>> dataValues;

            public ProcessCallContext(string processId)
            {
                ProcessId = processId;
                UniqueId = Guid.NewGuid().ToString();
                functionStack = new Stack<string>();
                dataValues = new ConcurrentDictionary<string, Func<object?>>();
            }

            public string ProcessId { get; }
            public string? CurrentFunctionId { get; set; }

            /// <summary>
            /// Tells apart two frames with the same ProcessId, such as the same process called
            /// twice.
            /// </summary>
            public string UniqueId { get; }

            public void PushFunction()
            {
                functionStack.Push(CurrentFunctionId!);
            }

            public void PopFunction()
            {
                CurrentFunctionId = functionStack.Pop();
            }

            public void AddOrUpdateDataValue(string id, Func<object?> getData)
            {
                // A later value for the same id replaces the earlier getter.
                dataValues.AddOrUpdate(id, getData, (key, value) => getData);
            }

            public bool ContainsDataValue(string id) => dataValues.ContainsKey(id);

            /// <summary>
            /// Throws for an unknown id, which is why callers check ContainsDataValue first.
            /// </summary>
            public object? GetDataValue(string id) => dataValues[id]?.Invoke();
        }

        public sealed class FinishedEventArgs : EventArgs
        {
            /// <summary>
            /// Indented JSON of the task's result, or null when there is no task or the result is
            /// not serializable.
            /// </summary>
            public string? Result { get; init; }
        }

        public sealed class UncaughtExceptionEventArgs : EventArgs
        {
            public required string ProcessId { get; init; }
            public required string FunctionId { get; init; }
            /// <summary>
            /// A copy of the current statement's messages, so it is not affected when the list is
            /// cleared later.
            /// </summary>
            public required IReadOnlyList<string> FunctionLog { get; init; }
            public required Exception Exception { get; init; }
        }

        public sealed class TraceLogEventArgs : EventArgs
        {
            public required string FunctionId { get; init; }
            public required string Message { get; init; }
        }
    }
}
