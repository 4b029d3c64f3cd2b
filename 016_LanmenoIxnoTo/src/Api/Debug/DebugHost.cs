/*
 * Loads a solution assembly into its own load context and builds a compiled solution from it, then
 * runs processes and services in that solution under a debugger. Each process or service context
 * that the context manager creates is wrapped in a ProcessThread or ServiceThread and tracked in
 * concurrent lookups keyed by execution ID or service ID. Thread events are re-raised as DebugHost
 * events by queuing callbacks on the DebugEventScheduler instead of invoking them on the thread
 * that fired them. StartProcessAsync records each task it creates under the task's ID, so that the
 * process context later created with that task ID is marked user-initiated. Threads leave the
 * lookups when they stop, and Dispose drains queued events before it unloads the assembly.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Runtime.Sdk;

namespace Lanmeno.IxnoTo.Api.Debug
{
    /// <summary>
    /// Callers configure it through init and required properties; the breakpoints, logpoints and
    /// name lookups are handed to every thread it creates.
    /// </summary>
    public sealed class DebugHost : IDisposable
    {
        /// <summary>
        /// Carries the concrete ProcessThread rather than IProcessThreadInfo, so handlers get the
        /// thread object itself and not only its state.
        /// </summary>
        public sealed class ProcessThreadAddedEventArgs : EventArgs
        {
            public required ProcessThread Thread { get; init; }
        }

        public class ProcessThreadEventArgs : EventArgs
        {
            public required IProcessThreadInfo ThreadInfo { get; init; }
        }

        public sealed class ProcessThreadFinishedEventArgs : ProcessThreadEventArgs
        {
            public required string Result { get; init; }
        }

        /// <summary>
        /// Copies the process ID, function ID and function log from the thread's own event, so
        /// handlers can show where the exception arose.
        /// </summary>
        public sealed class ProcessThreadUncaughtExceptionEventArgs : ProcessThreadEventArgs
        {
            public required string ProcessId { get; init; }
            public required string FunctionId { get; init; }
            public required IReadOnlyList<string> FunctionLog { get; init; }
            public required Exception Exception { get; init; }
        }

        /// <summary>
        /// Unlike the other service arguments, this one exposes the concrete ServiceThread and not
        /// only IServiceThreadInfo.
        /// </summary>
        public sealed class ServiceThreadStartingEventArgs : EventArgs
        {
            public required ServiceThread Thread { get; init; }
        }

        public sealed class ServiceThreadEventArgs : EventArgs
        {
            public required IServiceThreadInfo ThreadInfo { get; init; }
        }

        public sealed class ServiceThreadExceptionEventArgs : EventArgs
        {
            public required IServiceThreadInfo ThreadInfo { get; init; }
            public required Exception Exception { get; init; }
        }

        /// <summary>
        /// Used by both ServiceEventFired and ServiceEventRejected; DateTime holds the fire time in
        /// the first case and the rejection time in the second.
        /// </summary>
        public sealed class ServiceEventEventArgs : EventArgs
        {
            public required string EventName { get; init; }
            public required DateTime DateTime { get; init; }
        }

        /// <summary>
        /// ComponentId is filled from the function ID for process threads and from the service ID
        /// for service threads.
        /// </summary>
        public sealed class TraceLogEventArgs : EventArgs
        {
            public required string ComponentId { get; init; }
            public required string Message { get; init; }
        }

        /// <summary>
        /// Describes a service that never started: every flag is false except IsStopped.
        /// StartServiceAsync passes it when StartService throws, so failure handlers still receive
        /// the service ID and name.
        /// </summary>
        private sealed class UnstartedServiceThreadInfo : IServiceThreadInfo
        {
            public UnstartedServiceThreadInfo(string serviceId, string serviceName)
            {
                ServiceId = serviceId;
                ServiceName = serviceName;
            }

            public string ServiceId { get; }

            public string ServiceName { get; }

            public bool HasStarted => false;

            public bool IsRunning => false;

            public bool IsStopping => false;

            public bool IsStopped => true;

            public bool IsPaused => false;
        }

        /// <summary>
        /// Describes a process thread that has not started: Id is 0, the IDs are null, the
        /// collections are empty and IsStopped is true. One instance is shared through
        /// UnstartedThreadInfo because it holds no per-thread state.
        /// </summary>
        private sealed class UnstartedProcessThreadInfoInstance : IProcessThreadInfo
        {
            public int Id => 0;

            public string MainProcessId => null;

            public bool HasStarted => false;

            public bool IsRunning => false;

            public bool IsStopping => false;

            public bool IsStopped => true;

            public bool IsPaused => false;

            public bool DidFinish => false;

            public string CurrentFunctionId => null;

            public ProcessPauseReason? PauseReason => null;

            public string StepOverFunctionEndLocation => null;

            public IEnumerable<string> ActiveFunctionIds { get; } = [];

            public IEnumerable<DebugStatistics> Statistics { get; } = [];

            public IEnumerable<CallStackItem> CallStackItems { get; } = [];

            /// <summary>
            /// Value queries throw InvalidOperationException instead of returning false, so code
            /// holding this info gets an exception if it asks for values.
            /// </summary>
            public bool ContainsValue(string id)
                => throw new InvalidOperationException("The thread is not started.");

            public bool TryGetValue(string id, IEnumerable<string> path, out DebugValue debugValue)
                => throw new InvalidOperationException("The thread is not started.");
        }

        /// <summary>
        /// Every one of these is raised from a callback queued on debugEventScheduler and not from
        /// the thread that triggered it.
        /// </summary>
        public event EventHandler<ProcessThreadAddedEventArgs> ThreadAdded;
        public event EventHandler<ProcessThreadEventArgs> ThreadStarted;
        public event EventHandler<ProcessThreadEventArgs> ThreadPaused;
        public event EventHandler<ProcessThreadEventArgs> ThreadResumed;
        public event EventHandler<ProcessThreadFinishedEventArgs> ThreadFinished;
        public event EventHandler<ProcessThreadEventArgs> ThreadStopped;
        public event EventHandler<ProcessThreadUncaughtExceptionEventArgs> ThreadUncaughtException;
        public event EventHandler<ProcessThreadEventArgs> ThreadNextStatement;
        public event EventHandler<ServiceThreadStartingEventArgs> ServiceStarting;
        public event EventHandler<ServiceThreadEventArgs> ServiceStarted;
        public event EventHandler<ServiceThreadExceptionEventArgs> ServiceStartFailed;
        public event EventHandler<ServiceThreadEventArgs> ServiceStopping;
        public event EventHandler<ServiceThreadEventArgs> ServiceStopped;
        public event EventHandler<ServiceThreadExceptionEventArgs> ServiceStopFailed;
        public event EventHandler<ServiceThreadEventArgs> ServicePauseRequested;
        public event EventHandler<ServiceEventEventArgs> ServiceEventFired;
        public event EventHandler<ServiceEventEventArgs> ServiceEventRejected;
        public event EventHandler<TraceLogEventArgs> TraceLogOccurred;

        public static IProcessThreadInfo UnstartedThreadInfo { get; } = new UnstartedProcessThreadInfoInstance();

        public DebugHost(string assemblyFilePath, IEnumerable<BeltaroPackage> packagesInUse)
        {
            debugEventScheduler = new DebugEventScheduler();

            // The assembly at assemblyFilePath is loaded with the given packages; its Assembly is
            // what the compiled solution is built from, and Dispose unloads it.
            loadContext = new(assemblyFilePath, packagesInUse);
            contextManager = new();
            // The creation handlers are attached before the compiled solution exists, so any
            // context it creates is wrapped in a thread.
            contextManager.ProcessContextCreated += ContextManager_ProcessContextCreated;
            contextManager.ServiceContextCreated += ContextManager_ServiceContextCreated;

            // Settings start from an empty dictionary; the solution gets the context manager's
            // plugin service context factory, plus GetServiceContext as a delegate for looking up
            // service contexts.
            compiledSolution
                = Resolver
                    .Get<ICompiledSolutionFactory>()
                    .Create(
                        loadContext.Assembly,
                        new Lanmeno.Beltaro.Runtime.Sdk.Settings(
                            ImmutableDictionary<string, object>.Empty,
                            Resolver.Get<Lanmeno.Beltaro.Interfaces.Compilation.Settings.ISettingReferenceExtractor>()
                        ),
                        new ExecutionContextFactory(),
                        contextManager.GetPluginServiceContextFactory(),
                        contextManager.GetServiceContext);

            debugEventScheduler.Start();
        }

        /// <summary>
        /// When true, every process thread supports pausing and IsEventInSimpleDebugging always
        /// returns false.
        /// </summary>
        public bool SupportMultipleThreads { get; init; }

        /// <summary>
        /// Service whose event IDs pick out the processes handled by simple debugging; null turns
        /// simple debugging off.
        /// </summary>
        public Domain.Service DebuggedServiceForSimpleDebugging { get; init; }

        /// <summary>
        /// Write-only; the collection is stored as given and passed to every new ProcessThread.
        /// </summary>
        public required IReadOnlyCollection<string> Breakpoints
        {
            init => breakpoints = value;
        }

        public required IReadOnlyCollection<string> Logpoints
        {
            init => logpoints = value;
        }

        /// <summary>
        /// Maps service ID to name. It must contain every ID passed to StartServiceAsync, because
        /// the failure path reads it with the indexer.
        /// </summary>
        public required IReadOnlyDictionary<string, string> ServiceNameLookup
        {
            init => serviceNameLookup = value;
        }

        public required IReadOnlyDictionary<string, string> EventNameLookup
        {
            init => eventNameLookup = value;
        }

        #region Context manager events

        // When a process context is created

        private void ContextManager_ProcessContextCreated(object sender, ContextManager.ProcessContextCreatedEventArgs e)
        {
            // Returns the thread already tracked for a child context, or creates, registers and
            // announces a new one.
            ProcessThread RegisterNewThread()
            {
                // Create a thread to debug the process

                ProcessThread thread;

                // A context with a parent runs under an execution that is already tracked, so the
                // thread for its ExecutionId is reused; the indexer throws KeyNotFoundException if
                // no such thread is tracked.
                if (e.NewProcessContext.Parent != null)
                {
                    // Thread already exists so find it
                    return processThreadLookup[e.ExecutionId];
                }

                UserInitiatedProcess userInitiatedProcess = null;

                // TryRemove matches each task from StartProcessAsync to at most one context; a
                // task ID not in the lookup leaves userInitiatedProcess null.
                if (e.TaskId != null)
                    // The process context was created by a user-initiated task so remove it from the lookup
                    unmatchedUserInitiatedProcessLookup.TryRemove(e.TaskId.Value, out userInitiatedProcess);

                // A matched thread receives the task and its cancellation source and is marked
                // UserInitiated, which makes it support pausing once it starts.
                if (userInitiatedProcess != null)
                {
                    // Debugging a process invoked by the user "initiate" button
                    thread = new ProcessThread(e.ExecutionId, breakpoints, logpoints)
                    {
                        Task = userInitiatedProcess.Task,
                        CancellationTokenSource = userInitiatedProcess.CancellationTokenSource,
                        UserInitiated = true
                    };
                }
                else
                {
                    thread = new ProcessThread(e.ExecutionId, breakpoints, logpoints);
                }

                // Handlers are attached before the thread is added and before it receives its
                // context in AcceptProcessContext.
                RegisterEvents(thread);

                // The add runs inside the assertion, so a duplicate execution ID keeps the earlier
                // thread in the lookup, returns the new one anyway and reports the message through
                // the trace listeners.
                System.Diagnostics.Trace.Assert(
                    processThreadLookup.TryAdd(e.ExecutionId, thread),
                    $"A process thread with the execution ID [{e.ExecutionId}] already exists.");

                // The handler is checked for null now, but it is invoked later when the scheduler
                // runs the queued callback.
                if (ThreadAdded != null)
                {
                    debugEventScheduler.Add(() => ThreadAdded(this, new ProcessThreadAddedEventArgs
                    {
                        Thread = thread
                    }));
                }

                return thread;
            }

            // AcceptProcessContext runs for reused threads too, so a parent's thread receives each
            // of its child contexts.
            var thread = RegisterNewThread();
            thread.AcceptProcessContext(e.NewProcessContext);

            // Log events from the function
            e.NewProcessContext.FunctionLogMessage += (_, e) => componentLogger.Log(
                LogLevel.Trace,
                "{0}: {1}",
                e.ComponentId,
                e.Message);
        }

        /// <summary>
        /// Turns each ProcessThread event into a queued DebugHost event; Started also decides
        /// pausing support and drives simple debugging, and Stopped drops the thread from
        /// processThreadLookup.
        /// </summary>
        private void RegisterEvents(ProcessThread thread)
        {
            thread.Started += (sender, _) =>
            {
                bool isInSimpleDebugging = IsEventInSimpleDebugging(thread);

                // Pausing is supported if the thread is user-initiated, or the user has selected multiple threads, or
                // debugging a service via simple debugging (with started processes)
                thread.SupportsPausing = thread.UserInitiated || SupportMultipleThreads || isInSimpleDebugging;

                if (isInSimpleDebugging)
                {
                    // Reads the debugged service's thread with the indexer, which throws
                    // KeyNotFoundException if that service is not in serviceThreadLookup.
                    var debuggedServiceThread = serviceThreadLookup[DebuggedServiceForSimpleDebugging.Id];

                    // A paused debugged service hands its pause to the process it started: the new
                    // thread pauses and the service resumes, so stepping continues inside the
                    // process.
                    if (debuggedServiceThread.IsPaused)
                    {
                        // Simple debugging: pause the thread and resume the service
                        thread.Pause();
                        debuggedServiceThread.Resume();
                    }
                }

                if (ThreadStarted != null)
                {
                    debugEventScheduler.Add(() => ThreadStarted(this, new ProcessThreadEventArgs
                    {
                        ThreadInfo = (IProcessThreadInfo)sender
                    }));
                }
            };

            thread.Stopped += (sender, _) =>
            {
                // Remove the thread from the processes list
                ProcessThread t = (ProcessThread)sender;
                // A second Stopped for the same execution ID finds nothing to remove and trips the
                // assertion.
                System.Diagnostics.Trace.Assert(
                    processThreadLookup.TryRemove(t.ExecutionId, out var _),
                    $"A process thread with the execution ID [{t.ExecutionId}] was not found.");

                if (ThreadStopped != null)
                {
                    // ThreadInfo is the thread just removed, so handlers see its final state after
                    // it has left the lookup.
                    debugEventScheduler.Add(() => ThreadStopped(this, new ProcessThreadEventArgs
                    {
                        ThreadInfo = t
                    }));
                }
            };

            thread.Paused += (sender, _) =>
            {
                if (ThreadPaused != null)
                {
                    debugEventScheduler.Add(() => ThreadPaused(this, new ProcessThreadEventArgs
                    {
                        ThreadInfo = (IProcessThreadInfo)sender
                    }));
                }
            };

            thread.Resumed += (sender, _) =>
            {
                if (ThreadResumed != null)
                {
                    debugEventScheduler.Add(() => ThreadResumed(this, new ProcessThreadEventArgs
                    {
                        ThreadInfo = (IProcessThreadInfo)sender
                    }));
                }
            };

            thread.Finished += (sender, e) =>
            {
                if (ThreadFinished != null)
                {
                    debugEventScheduler.Add(() => ThreadFinished(this, new ProcessThreadFinishedEventArgs
                    {
                        ThreadInfo = (IProcessThreadInfo)sender,
                        Result = e.Result,
                    }));
                }
            };

            // Thread has thrown an uncaught exception
            thread.UncaughtException += (sender, e) =>
            {
                if (ThreadUncaughtException != null)
                {
                    // The exception object is passed through unchanged, together with the copied
                    // identifiers and log.
                    debugEventScheduler.Add(() => ThreadUncaughtException(this, new ProcessThreadUncaughtExceptionEventArgs
                    {
                        ThreadInfo = (IProcessThreadInfo)sender,
                        FunctionId = e.FunctionId,
                        FunctionLog = e.FunctionLog,
                        ProcessId = e.ProcessId,
                        Exception = e.Exception,
                    }));
                }
            };

            // Pause at next statement
            thread.NextStatement += (sender, _) =>
            {
                if (ThreadNextStatement != null)
                {
                    debugEventScheduler.Add(() => ThreadNextStatement(this, new ProcessThreadEventArgs
                    {
                        ThreadInfo = (IProcessThreadInfo)sender
                    }));
                }
            };

            // Trace log
            thread.TraceLog += (_, e) =>
            {
                if (TraceLogOccurred != null)
                {
                    // The function ID becomes ComponentId, so trace output from processes and
                    // services shares one event.
                    debugEventScheduler.Add(() => TraceLogOccurred(this, new TraceLogEventArgs
                    {
                        ComponentId = e.FunctionId,
                        Message = e.Message
                    }));
                }
            };
        }

        /// <summary>
        /// Returns true only when SupportMultipleThreads is false and the thread's MainProcessId
        /// equals the Id of one of the debugged service's events. Example: a service with events
        /// "a" and "b" gives true for MainProcessId "b", false for "c", and false in every case
        /// when no service is set.
        /// </summary>
        private bool IsEventInSimpleDebugging(ProcessThread thread)
        {
            // Support handling the event if the user has not selected multiple threads (i.e. simple debugging the service with
            // started processes only) *and* the process was started from the debugged service - we can use the fact that
            // the event ID is equal to the ID of the process that the service starts when the event occurs
            bool isSimpleDebuggingStartedProcessEnabled = !SupportMultipleThreads;

            // Looks the thread up again by ExecutionId instead of using the argument, so the
            // thread must still be in processThreadLookup or the indexer throws.
            ProcessThread processThreadForEvent = processThreadLookup[thread.ExecutionId];
            bool isEventFromDebuggedService
                = DebuggedServiceForSimpleDebugging != null
                    && DebuggedServiceForSimpleDebugging.Events.Any(x => x.Id == processThreadForEvent.MainProcessId);

            return isSimpleDebuggingStartedProcessEnabled && isEventFromDebuggedService;
        }

        // When a service context is created

        private void ContextManager_ServiceContextCreated(object sender, ContextManager.ServiceContextCreatedEventArgs e)
        {
            // Unlike process contexts, every service context gets a new ServiceThread; a second
            // context for a tracked service ID trips the assertion and keeps the earlier thread in
            // the lookup.
            ServiceThread RegisterNewThread()
            {
                var thread = new ServiceThread(e.ServiceId, serviceNameLookup, eventNameLookup);
                RegisterEvents(thread);

                System.Diagnostics.Trace.Assert(
                    serviceThreadLookup.TryAdd(e.ServiceId, thread),
                    $"A service thread for the service with ID [{e.ServiceId}] already exists.");

                return thread;
            }

            // The thread is registered before it accepts its context, so events raised from the
            // context reach the handlers attached by RegisterEvents.
            var thread = RegisterNewThread();
            thread.AcceptServiceContext(e.NewServiceContext);

            // Log events from the service
            e.NewServiceContext.ServiceLogMessage += (_, e) => componentLogger.Log(
                LogLevel.Trace,
                "{0}: {1}",
                e.ComponentId,
                e.Message);
        }

        /// <summary>
        /// Turns each ServiceThread event into a queued DebugHost event; Stopped always drops the
        /// thread from the lookup, while ServiceException drops it only when the solution reports
        /// the service as not running.
        /// </summary>
        private void RegisterEvents(ServiceThread thread)
        {
            thread.Starting += (sender, _) =>
            {
                if (ServiceStarting != null)
                {
                    debugEventScheduler.Add(() => ServiceStarting(this, new ServiceThreadStartingEventArgs
                    {
                        Thread = (ServiceThread)sender
                    }));
                }
            };

            thread.Started += (sender, _) =>
            {
                if (ServiceStarted != null)
                {
                    debugEventScheduler.Add(() => ServiceStarted(this, new ServiceThreadEventArgs
                    {
                        ThreadInfo = (IServiceThreadInfo)sender
                    }));
                }
            };

            thread.Stopping += (sender, _) =>
            {
                if (ServiceStopping != null)
                {
                    debugEventScheduler.Add(() => ServiceStopping(this, new ServiceThreadEventArgs
                    {
                        ThreadInfo = (IServiceThreadInfo)sender
                    }));
                }
            };

            thread.Stopped += (sender, _) =>
            {
                var thread = (ServiceThread)sender;

                // Removal happens now, on the raising thread, so IsServiceActive turns false
                // before ServiceStopped handlers run.
                RemoveServiceThreadFromLookup(thread);

                if (ServiceStopped != null)
                {
                    debugEventScheduler.Add(() => ServiceStopped(this, new ServiceThreadEventArgs
                    {
                        ThreadInfo = thread
                    }));
                }
            };

            thread.ServiceException += (sender, e) =>
            {
                var thread = (ServiceThread)sender;

                // Remove the service from the lookup if it is no longer running
                if (!IsServiceRunning(thread.ServiceId))
                {
                    RemoveServiceThreadFromLookup(thread);
                }

                // Raise ServiceStopFailed if the service had previously started
                if (thread.HasStarted && ServiceStopFailed != null)
                {
                    debugEventScheduler.Add(() => ServiceStopFailed(this, new ServiceThreadExceptionEventArgs
                    {
                        ThreadInfo = thread,
                        Exception = e.Exception
                    }));
                }
            };

            thread.PauseRequested += (sender, _) =>
            {
                if (ServicePauseRequested != null)
                {
                    debugEventScheduler.Add(() => ServicePauseRequested(this, new ServiceThreadEventArgs
                    {
                        ThreadInfo = (IServiceThreadInfo)sender
                    }));
                }
            };

            thread.EventFired += (sender, e) =>
            {
                if (ServiceEventFired != null)
                {
                    // Passes the event name and fire time from the thread's event; the service
                    // itself is not identified in these arguments.
                    debugEventScheduler.Add(() => ServiceEventFired(this, new ServiceEventEventArgs
                    {
                        EventName = e.EventName,
                        DateTime = e.EventFireTime,
                    }));
                }
            };

            thread.EventRejected += (sender, e) =>
            {
                if (ServiceEventRejected != null)
                {
                    debugEventScheduler.Add(() => ServiceEventRejected(this, new ServiceEventEventArgs
                    {
                        EventName = e.EventName,
                        DateTime = e.EventRejectedTime
                    }));
                }
            };

            thread.TraceLog += (_, e) =>
            {
                if (TraceLogOccurred != null)
                {
                    debugEventScheduler.Add(() => TraceLogOccurred(this, new TraceLogEventArgs
                    {
                        ComponentId = e.ServiceId,
                        Message = e.Message
                    }));
                }
            };
        }

        #endregion

        /// <summary>
        /// Queued handlers are drained while the assembly is still loaded, then the scheduler stops
        /// and the load context unloads. It does not stop running threads, which is what
        /// StopAllThreads does.
        /// </summary>
        public void Dispose()
        {
            FlushEvents();
            debugEventScheduler.Stop();
            loadContext.Unload();
        }

        /// <summary>
        /// The task is created unstarted and registered under its ID before it starts, so the entry
        /// already exists when ExecuteProcess creates the process context carrying that task ID.
        /// The returned task completes with the ProcessOutcome, and a null parameter dictionary
        /// becomes an empty one.
        /// </summary>
        public Task StartProcessAsync(string processId, IReadOnlyDictionary<string, object> parameters = null)
        {
            var debugProcessCancellationTokenSource = new CancellationTokenSource();
            var task = new Task<ProcessOutcome>(
                () => compiledSolution.ExecuteProcess(
                    processId,
                    parameters ?? ImmutableDictionary<string, object>.Empty,
                    contextManager.GetProcessContextFactory()),
                debugProcessCancellationTokenSource.Token,
                TaskCreationOptions.LongRunning);

            // A task ID already present trips the assertion and leaves the earlier entry, so the
            // process context for this task would not be matched.
            System.Diagnostics.Trace.Assert(
                unmatchedUserInitiatedProcessLookup.TryAdd(
                    task.Id,
                    new UserInitiatedProcess(task, debugProcessCancellationTokenSource)),
                $"A task with the ID [{task.Id}] already exists.");

            task.Start();

            return task;
        }

        /// <summary>
        /// Reports whether a ServiceThread is tracked, which can differ from IsServiceRunning,
        /// since that asks the compiled solution directly.
        /// </summary>
        public bool IsServiceActive(string serviceId)
            => serviceThreadLookup.ContainsKey(serviceId);

        public bool IsServiceRunning(string serviceId)
        {
            try
            {
                // Any exception from the query is treated as not running.
                return compiledSolution.IsServiceRunning(serviceId);
            }
            catch
            {
                return false;
            }
        }

        public Task StartServiceAsync(string serviceId)
        {
            // StartService runs on the thread pool, and its exceptions never fault the returned
            // task; they are reported through a queued ServiceStartFailed instead. That handler is
            // checked with ?. only when the callback runs, unlike the other events.
            return Task.Run(() =>
            {
                try
                {
                    compiledSolution.StartService(serviceId);
                }
                catch (Exception ex)
                {
                    debugEventScheduler.Add(() => ServiceStartFailed?.Invoke(this, new ServiceThreadExceptionEventArgs
                    {
                        ThreadInfo = new UnstartedServiceThreadInfo(
                            serviceId,
                            serviceNameLookup[serviceId]),
                        Exception = ex
                    }));
                }
            });
        }

        public Task StopServiceAsync(string serviceId)
        {
            // Every exception is discarded, so the returned task always completes without a fault;
            // the outcome can be seen only through the service thread events.
            return Task.Run(() => { try { compiledSolution.StopService(serviceId); } catch { } });
        }

        public void StopAllThreads()
        {
            // Stop all services
            foreach (var thread in serviceThreadLookup.Values.ToArray())
            {
                // Only running services are stopped, and a failure to stop one does not prevent
                // the others from being stopped.
                if (thread.IsRunning)
                {
                    try
                    {
                        compiledSolution.StopService(thread.ServiceId);
                    }
                    catch { }
                }
            }

            // The process snapshot is taken after the services are stopped, so process threads
            // that the services registered up to then are included.
            var processThreads = processThreadLookup.Values.ToArray();

            // Request cancellation for all threads first
            foreach (var t in processThreads)
            {
                t.Stop(waitForStop: false);
            }

            // Now wait for all of them to cancel
            foreach (var t in processThreads)
            {
                t.Stop(waitForStop: true);
            }
        }

        /// <summary>
        /// Waits for all pending events to be fired
        /// </summary>
        public void FlushEvents()
            => debugEventScheduler.WaitForIdle();

        /// <summary>
        /// Shared by Stopped and ServiceException; removing the same service twice trips the
        /// assertion.
        /// </summary>
        private void RemoveServiceThreadFromLookup(ServiceThread t)
            => System.Diagnostics.Trace.Assert(
                serviceThreadLookup.TryRemove(t.ServiceId, out var _),
                $"A service thread for the service with ID [{t.ServiceId}] was not found.");

        /// <summary>
        /// Holds a task and its cancellation source from StartProcessAsync until the matching
        /// process context appears.
        /// </summary>
        private sealed record UserInitiatedProcess(
            Task<ProcessOutcome> Task,
            CancellationTokenSource CancellationTokenSource);

        private readonly SolutionAssemblyLoadContext loadContext;
        private readonly ICompiledSolution compiledSolution;
        private readonly ContextManager contextManager;
        private readonly DebugEventScheduler debugEventScheduler;

        /// <summary>
        /// Keyed by Task.Id; an entry is removed when a context with that TaskId is created, and
        /// stays if no such context appears.
        /// </summary>
        private readonly ConcurrentDictionary<int, UserInitiatedProcess> unmatchedUserInitiatedProcessLookup
            = new();

        /// <summary>
        /// Keyed by execution ID; child contexts share their parent's entry instead of adding their
        /// own.
        /// </summary>
        private readonly ConcurrentDictionary<string, ProcessThread> processThreadLookup = new();
        private readonly ConcurrentDictionary<string, ServiceThread> serviceThreadLookup = new();
        private readonly IReadOnlyCollection<string> breakpoints;
        private readonly IReadOnlyCollection<string> logpoints;
        private readonly IReadOnlyDictionary<string, string> serviceNameLookup;
        private readonly IReadOnlyDictionary<string, string> eventNameLookup;

        private const string LoggerName = "DebugComponentLogger";
        /// <summary>
        /// Receives the function and service log messages at Trace level under the name in
        /// LoggerName.
        /// </summary>
        private readonly Logger componentLogger = LogManager.Instance.GetLogger(LoggerName);
    }
}
