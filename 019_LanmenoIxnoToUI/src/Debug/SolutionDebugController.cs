using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.UI.Editors.Debug.InputParameterValuesEditor;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Packages.Api.Client;
using Service = Lanmeno.Beltaro.Domain.Service;
using Solution = Lanmeno.Beltaro.Domain.Solution;
using Lanmeno.Beltaro.Runtime.Api;
using ProcessThread = Lanmeno.IxnoTo.Api.Debug.ProcessThread;

namespace Lanmeno.IxnoTo.UI.Debug
{
    /// <summary>
    /// Controls debugging in the context of the loaded solution.
    /// </summary>
    internal sealed class SolutionDebugController
    {
        #region Constants

        /// <summary>
        /// How many milliseconds to wait before updating the debugging info displayed to the user.
        /// </summary>
        private const double UpdateInfoTimerInterval = 200;

        /// <summary>
        /// The amount of time to wait for all threads to stop before assuming they won't stop.
        /// </summary>
        private static readonly TimeSpan ExitDebugModeTimeout = TimeSpan.FromSeconds(5);

        #endregion

        #region Fields

        /// <summary>
        /// Delegate for getting the list of packages in the current solution.
        /// </summary>
        private readonly Func<IEnumerable<BeltaroPackage>> getPackagesInUse;

        /// <summary>
        /// Controller for managing the list of breakpoints.
        /// </summary>
        private readonly BreakpointsController breakpointsController;

        /// <summary>
        /// Controller for managing the list of logpoints.
        /// </summary>
        private readonly LogpointsController logpointsController;

        /// <summary>
        /// This component is responsible for caching input parameter values entered for a process during debugging.
        /// </summary>
        private readonly InputParameterValuesCache inputParameterValuesCache;

        /// <summary>
        /// Timer for periodically updating the debugging info displayed to the user.
        /// </summary>
        private readonly System.Timers.Timer infoUpdateTimer;

        /// <summary>
        /// DateTime representing when debug mode was started. Only used for analytics.
        /// </summary>
        private DateTime debugStartTime;

        /// <summary>
        /// Folder path used to store build assets.
        /// </summary>
        private string? buildFolderPath;

        /// <summary>
        /// Task that is used to compile the web service assembly and attach the debugger to it.
        /// </summary>
        private Task? compileTask;

        /// <summary>
        /// Component responsible for starting the app host and providing wrapped connections to it.
        /// </summary>
        private DebugHost? debugHost;

        /// <summary>
        /// The currently active process thread.
        /// </summary>
        private ProcessThread? activeThread;

        /// <summary>
        /// Cancels the compile task when debug mode is exited.
        /// </summary>
        private CancellationTokenSource? compilerCancellationTokenSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates the class.
        /// </summary>
        /// <param name="controller">An instance of the UIController class to hook debug events.</param>
        /// <param name="breakpointsController">An instance of the breakpoints editor module.</param>
        /// <param name="logpointsController">An instance of the logpoints editor module.</param>
        public SolutionDebugController(UIController controller, BreakpointsController breakpointsController, LogpointsController logpointsController)
        {
            // The cache outlives debug sessions. Values entered in one session are offered again
            // in the next one until the solution closes.
            this.inputParameterValuesCache = new InputParameterValuesCache();
            // 200 ms means about five info updates a second while a thread runs.
            this.infoUpdateTimer = new System.Timers.Timer(UpdateInfoTimerInterval);
            this.getPackagesInUse = controller.GetPackagesInUse;
            this.breakpointsController = breakpointsController;
            this.logpointsController = logpointsController;
            // Cached parameter values belong to one solution, so they are dropped when it closes.
            controller.SolutionClosed += (oldSolutionPath, newSolutionPath) => this.inputParameterValuesCache.Clear();
            // Elapsed fires on a thread pool thread. NotifyInfoUpdate marshals the event to the UI
            // thread.
            this.infoUpdateTimer.Elapsed += (_, _) => NotifyInfoUpdate();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a value indicating whether the controller is currently in debug mode.
        /// Initiated when the StartEnterDebugMode method is called and ended when the StartExitDebugMode method is called.
        /// </summary>
        public bool IsDebugging { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the debugger is currently attached to the executing process.
        /// </summary>
        public bool IsDebuggerAttached { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the controller is shutting down
        /// but hasn't finished doing so yet.
        /// </summary>
        public bool IsStopping { get; private set; }

        /// <summary>
        /// Gets the currently active process thread.
        /// </summary>
        public IProcessThreadInfo? ActiveThread
        {
            get { return this.activeThread; }
        }

        /// <summary>
        /// Sets the active thread, overriding the default behaviour of activating the first thread to start.
        /// </summary>
        /// <param name="newActiveThread">The thread to activate.</param>
        /// <param name="didUserSelectThread">Whether the new active thread was selected by the user.</param>
        public void SetActiveThread(IProcessThreadInfo? newActiveThread, bool didUserSelectThread = false)
        {
            // Reselecting the same thread raises nothing and leaves the timer as it is.
            if (newActiveThread != this.activeThread)
            {
                // The cast requires a ProcessThread. Any other IProcessThreadInfo implementation
                // throws InvalidCastException here.
                this.activeThread = (ProcessThread?)newActiveThread;
                UIHelpers.RaiseEventHandlerOnUIThread(ActiveThreadChanged, this, new ActiveThreadChangedEventArgs { ActiveThread = newActiveThread, DidUserSelectThread = didUserSelectThread });
                // The timer ticks only while the active thread is running. A paused, stopped or
                // null thread stops the updates.
                if (this.activeThread is not null && this.activeThread.IsRunning)
                {
                    this.infoUpdateTimer.Start();
                }
                else
                {
                    this.infoUpdateTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Puts the controller into debug mode.
        /// </summary>
        /// <param name="solution">The solution to debug.</param>
        public void StartEnterDebugMode(Solution solution)
        {
            DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);

            this.IsDebugging = true;
            this.debugStartTime = DateTime.Now;
            // This is raised before compilation starts, so panels switch into debug mode straight
            // away.
            UIHelpers.RaiseEventHandlerOnUIThread(DebugModeEntered, this);

            // The GUID in "N" format (32 hex digits, no hyphens) gives each session its own
            // folder, so sessions never share build output. The folder is deleted recursively on
            // exit.
            this.buildFolderPath = Path.Combine(Path.GetTempPath(), $"Beltaro_Compiler_{Guid.NewGuid():N}");
            Directory.CreateDirectory(this.buildFolderPath);

            this.compilerCancellationTokenSource = new CancellationTokenSource();
            var currentCompilerCancellationToken = this.compilerCancellationTokenSource.Token;

            // Compile and attach run off the UI thread. StartExitDebugMode chains its cleanup onto
            // this task, so teardown waits until attach has succeeded, failed or been cancelled.
            this.compileTask = Task.Factory.StartNew(() =>
            {
                var implementation = CompileAndLog(solution, currentCompilerCancellationToken);
                // The compile step can finish after exit was requested. Checking the token here
                // stops a cancelled session from going on to build a debug host. The token passed
                // to StartNew only prevents the task from starting if it is already cancelled.
                currentCompilerCancellationToken.ThrowIfCancellationRequested();
                AttachDebugger(implementation, solution.AllServices);
            }, this.compilerCancellationTokenSource.Token);
        }

        /// <summary>
        /// Starts exiting debug mode.
        /// </summary>
        public void StartExitDebugMode()
        {
            // The duration is measured from debugStartTime, which StartEnterDebugMode sets.
            DesignerAnalyticsDebugging.DebugModeExit(DesignerAnalyticsClient.Log, DateTime.Now.Subtract(this.debugStartTime), DesignerAnalyticsDebugging.DebugType.Service);

            // A second call while shutdown is in progress returns here without cancelling or
            // tearing down again.
            if (this.IsStopping)
            {
                return;
            }

            this.IsStopping = true;

            UIHelpers.RaiseEventHandlerOnUIThread(DebugModeExiting, this);

            this.infoUpdateTimer.Stop();

            // The compile task checks this token after compiling and before attaching. The field
            // is nulled so the next StartEnterDebugMode creates a fresh source.
            this.compilerCancellationTokenSource!.Cancel();
            this.compilerCancellationTokenSource = null;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // This is a local snapshot, so the finally block can null the field without
                    // affecting what the continuation works on.
                    var currentCompileTask = this.compileTask;
                    if (currentCompileTask is null)
                    {
                        return;
                    }

                    // ContinueWith runs whether the compile task succeeded, faulted or was
                    // cancelled. Wait is bounded by ExitDebugModeTimeout (5 seconds). After that,
                    // the finally block resets state even if cleanup is still in progress.
                    currentCompileTask.ContinueWith(_ =>
                    {
                        this.IsDebuggerAttached = false;
                        // Read once the compile task has ended, so a host that attach created
                        // after exit was requested is stopped too.
                        var currentDebugHost = this.debugHost;
                        if (currentDebugHost is not null)
                        {
                            currentDebugHost.StopAllThreads();
                            currentDebugHost.Dispose();
                        }
                        Directory.Delete(this.buildFolderPath!, true);
                    }).Wait(ExitDebugModeTimeout);
                }
                finally
                {
                    // This runs even when there was no compile task or the wait timed out. The
                    // flags therefore always end cleared, and DebugModeExited is always raised.
                    this.compileTask = null;
                    this.debugHost = null;
                    this.IsStopping = false;
                    this.IsDebugging = false;
                    this.IsDebuggerAttached = false;
                    // This raises ActiveThreadChanged and stops the timer, but only if a thread
                    // was active.
                    SetActiveThread(null);
                    UIHelpers.RaiseEventHandlerOnUIThread(DebugModeExited, this);
                }
            });
        }

        /// <summary>
        /// Returns whether a service is active.
        /// </summary>
        /// <param name="service">The service.</param>
        public bool IsServiceActive(Service service) =>
            this.IsDebuggerAttached && this.debugHost!.IsServiceActive(service.Id);

        /// <summary>
        /// Returns whether a service is running.
        /// </summary>
        public bool IsServiceRunning(Service service) =>
            this.IsDebuggerAttached && this.debugHost!.IsServiceRunning(service.Id);

        /// <summary>
        /// Starts a service.
        /// </summary>
        public void StartService(Service service)
        {
            // This requires an attached host. Calling it before attach throws
            // NullReferenceException. The returned task is not awaited.
            this.debugHost!.StartServiceAsync(service.Id);
        }

        /// <summary>
        /// Stops a service.
        /// </summary>
        public void StopService(Service service)
        {
            // This requires an attached host. Its outcome arrives through the ServiceStopping,
            // ServiceStopped and ServiceStopFailed events.
            this.debugHost!.StopServiceAsync(service.Id);
        }

        /// <summary>
        /// Starts debugging a thread.
        /// </summary>
        /// <param name="process">The process whose thread will be started during debugging.</param>
        public void StartThread(ProcessBase process)
        {
            IReadOnlyDictionary<string, object?>? inputParameters = null;

            if (process.Parameters is not null)
            {
                var inputParameterValuesEditor = new InputParameterValuesEditor();
                // When Display returns false, no process is started. A process with null
                // Parameters starts with null inputs and no prompt.
                if (!inputParameterValuesEditor.Display(process, this.inputParameterValuesCache))
                {
                    return;
                }
                inputParameters = inputParameterValuesEditor.GetParameterValues();
            }

            DesignerAnalyticsDebugging.DebugStart(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);
            // The start call is not awaited. Its outcome arrives later through the ThreadAdded and
            // ThreadStarted events.
            this.debugHost!.StartProcessAsync(process.Id, inputParameters);
        }

        /// <summary>
        /// Resumes executing the active thread, either because it was paused, or has stopped on a breakpoint.
        /// </summary>
        public void ResumeActiveThread()
        {
            DesignerAnalyticsDebugging.DebugResume(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);
            // This requires an active thread. Updates restart because the thread runs again.
            this.activeThread!.Resume();
            this.infoUpdateTimer.Start();
        }

        /// <summary>
        /// Pauses the active thread.
        /// </summary>
        public void PauseActiveThread()
        {
            DesignerAnalyticsDebugging.DebugPause(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);
            // Updates stop while the thread is paused. ThreadPaused from the host also stops them.
            this.activeThread!.Pause();
            this.infoUpdateTimer.Stop();
        }

        /// <summary>
        /// Stops the active thread.
        /// </summary>
        public void StopActiveThread()
        {
            DesignerAnalyticsDebugging.DebugStop(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);
            // The thread is stopped with a false argument, and periodic updates end at once.
            this.activeThread!.Stop(false);
            this.infoUpdateTimer.Stop();
        }

        /// <summary>
        /// Executes the next statement in the active thread and breaks again.
        /// </summary>
        public void StepOver()
        {
            DesignerAnalyticsDebugging.DebugStepOver(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);
            // The timer restarts because the thread runs until it breaks again. ThreadPaused or
            // ThreadNextStatement then refreshes the panels.
            this.activeThread!.StepOver();
            this.infoUpdateTimer.Start();
        }

        /// <summary>
        /// Executes the next statement in the active thread and breaks again,
        /// but steps into function blocks.
        /// </summary>
        public void StepInto()
        {
            DesignerAnalyticsDebugging.DebugStepInto(DesignerAnalyticsClient.Log, DesignerAnalyticsDebugging.DebugType.Service);
            this.activeThread!.StepInto();
            this.infoUpdateTimer.Start();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when debug mode is entered.
        /// </summary>
        public event EventHandler? DebugModeEntered;

        /// <summary>
        /// Called when the controller begins leaving debug mode,
        /// but it may take a while for threads to stop.
        /// </summary>
        public event EventHandler? DebugModeExiting;

        /// <summary>
        /// Called when the controller has left debug mode and all threads have stopped.
        /// </summary>
        public event EventHandler? DebugModeExited;

        /// <summary>
        /// Called when assemblies are being compiled.
        /// </summary>
        public event EventHandler? CompileStarted;

        /// <summary>
        /// Called when assemblies are successfully compiled.
        /// </summary>
        public event EventHandler? CompileSucceeded;

        /// <summary>
        /// Called when assemblies fail to compile.
        /// </summary>
        public event EventHandler<CompileFailedEventArgs>? CompileFailed;

        /// <summary>
        /// Called when the debugger is being attached.
        /// </summary>
        public event EventHandler? AttachStarted;

        /// <summary>
        /// Called when the debugger is successfully attached.
        /// </summary>
        public event EventHandler? Attached;

        /// <summary>
        /// Called when the debugger fails to attach.
        /// </summary>
        public event EventHandler<AttachFailedEventArgs>? AttachFailed;

        /// <summary>
        /// Called when a thread is added to the list of threads being debugged.
        /// This occurs before it starts.
        /// </summary>
        public event EventHandler<ThreadEventArgs>? ThreadAdded;

        /// <summary>
        /// Called when a thread is started.
        /// </summary>
        public event EventHandler<ThreadEventArgs>? ThreadStarted;

        /// <summary>
        /// Called when a thread has been stopped.
        /// </summary>
        public event EventHandler<ThreadEventArgs>? ThreadStopped;

        /// <summary>
        /// Called when a thread has been paused.
        /// </summary>
        public event EventHandler<ThreadEventArgs>? ThreadPaused;

        /// <summary>
        /// Called when a thread has been resumed.
        /// </summary>
        public event EventHandler<ThreadEventArgs>? ThreadResumed;

        /// <summary>
        /// Called when a thread completes normally.
        /// </summary>
        public event EventHandler<ThreadFinishedEventArgs>? ThreadFinished;

        /// <summary>
        /// Called when a thread has an uncaught exception.
        /// </summary>
        public event EventHandler<ThreadUncaughtExceptionEventArgs>? ThreadUncaughtException;

        /// <summary>
        /// Called periodically while a thread is executing.
        /// </summary>
        public event EventHandler<InfoUpdateEventArgs>? InfoUpdate;

        /// <summary>
        /// Called when the web service calls the Debug.TraceLog.Trace function.
        /// </summary>
        public event EventHandler<TraceLogEventArgs>? TraceLog;

        /// <summary>
        /// Called when the active thread has changed (either via user selection or when a new thread stops).
        /// </summary>
        public event EventHandler<ActiveThreadChangedEventArgs>? ActiveThreadChanged;

        /// <summary>
        /// Called when a service is starting.
        /// </summary>
        public event EventHandler<ServiceEventArgs>? ServiceStarting;

        /// <summary>
        /// Called when a service has started.
        /// </summary>
        public event EventHandler<ServiceEventArgs>? ServiceStarted;

        /// <summary>
        /// Called when a service has failed to start.
        /// </summary>
        public event EventHandler<ServiceFailedEventArgs>? ServiceStartFailed;

        /// <summary>
        /// Called when a service is being stopped.
        /// </summary>
        public event EventHandler<ServiceEventArgs>? ServiceStopping;

        /// <summary>
        /// Called when a service has stopped.
        /// </summary>
        public event EventHandler<ServiceEventArgs>? ServiceStopped;

        /// <summary>
        /// Called when a service failed to stop.
        /// </summary>
        public event EventHandler<ServiceFailedEventArgs>? ServiceStopFailed;

        #endregion

        #region Event Handler Event Args

        public sealed class CompileFailedEventArgs : EventArgs
        {
            public required string CompileErrors { get; init; }
        }

        public sealed class AttachFailedEventArgs : EventArgs
        {
            public required string AttachErrors { get; init; }
        }

        public class ThreadEventArgs : EventArgs
        {
            public required IProcessThreadInfo ThreadInfo { get; init; }

            public required bool IsActiveThread { get; init; }
        }

        public sealed class ThreadFinishedEventArgs : ThreadEventArgs
        {
            public required string Result { get; init; }
        }

        public sealed class ThreadUncaughtExceptionEventArgs : ThreadEventArgs
        {
            public required string ProcessId { get; init; }
            public required string FunctionId { get; init; }
            public required IReadOnlyList<string> FunctionLog { get; init; }
            public required Exception Exception { get; init; }
        }

        public sealed class InfoUpdateEventArgs : EventArgs
        {
            public required IProcessThreadInfo ActiveThreadInfo { get; init; }
        }

        public sealed class TraceLogEventArgs : EventArgs
        {
            public required string Location { get; init; }
            public required string Message { get; init; }
        }

        public sealed class ActiveThreadChangedEventArgs : EventArgs
        {
            public required IProcessThreadInfo? ActiveThread { get; init; }
            public bool DidUserSelectThread { get; init; }
        }

        public class ServiceEventArgs : EventArgs
        {
            public required string ServiceId { get; init; }
            public required string ServiceName { get; init; }
        }

        public sealed class ServiceFailedEventArgs : ServiceEventArgs
        {
            public required Exception Exception { get; init; }
        }

        #endregion

        #region Event Handlers for Other UI Controllers

        private void Controller_SolutionClosed(string oldSolutionPath, string newSolutionPath)
        {
            this.inputParameterValuesCache.Clear();
        }

        private void InfoUpdateTimer_Tick(object? sender, ElapsedEventArgs e)
        {
            NotifyInfoUpdate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Compiles the service and logs the result.
        /// </summary>
        private string CompileAndLog(Solution solution, CancellationToken cancellationToken)
        {
            DesignerAnalyticsCompiling.CompileStarted(DesignerAnalyticsClient.Log);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                UIHelpers.RaiseEventHandlerOnUIThread(CompileStarted, this);
                var implementation = Compile(solution);
                // Cancellation is checked once the compile returns. OperationCanceledException is
                // excluded from the catch below, so a cancelled run never reports CompileFailed.
                cancellationToken.ThrowIfCancellationRequested();
                stopwatch.Stop();
                UIHelpers.RaiseEventHandlerOnUIThread(CompileSucceeded, this);
                DesignerAnalyticsCompiling.CompileSuccess(DesignerAnalyticsClient.Log, stopwatch.Elapsed);
                return implementation;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                UIHelpers.RaiseEventHandlerOnUIThread(CompileFailed, this, new CompileFailedEventArgs { CompileErrors = ExceptionHelpers.ExtractAllExceptionText(ex) });
                DesignerAnalyticsCompiling.CompileError(DesignerAnalyticsClient.Log, ex);
                // Rethrowing faults the compile task, so AttachDebugger is never reached after a
                // compile error.
                throw;
            }
        }

        /// <summary>
        /// Compiles the solution into temp files required to launch the app host.
        /// </summary>
        /// <param name="solution">The Beltaro solution that contains the web service.</param>
        /// <returns>The path to the compiled web service implementation assembly.</returns>
        /// <exception cref="Exception">
        /// An exception will be thrown if there are compile errors.
        /// </exception>
        private string Compile(Solution solution)
        {
            // Debugger.IsAttached tells the compiler whether the designer itself is running under
            // a .NET debugger.
            return Resolver.Get<ICompiler>().CompileSolution(new CompilerParams(new CompilerClient(solution), this.buildFolderPath!, ImmutableDictionary<string, object>.Empty, Resolver.Get<Interfaces.Plugin.Types.ITypeReferenceFactory>(), Debugger.IsAttached));
        }

        /// <summary>
        /// Attaches the debugger to the compiled web service implementation assembly.
        /// </summary>
        /// <param name="assemblyFilePath">The path to the compiled web service implementation assembly.</param>
        /// <param name="allServices">List of services in the solution (needed to set up debugging).</param>
        /// <exception cref="Exception">
        /// An exception will be thrown if attaching fails.
        /// </exception>
        private void AttachDebugger(string assemblyFilePath, IEnumerable<Service> allServices)
        {
            try
            {
                UIHelpers.RaiseEventHandlerOnUIThread(AttachStarted, this);

                // ToImmutableDictionary throws ArgumentException on duplicate service or event
                // ids. That lands in the catch below and is reported as AttachFailed.
                this.debugHost = new DebugHost(assemblyFilePath, this.getPackagesInUse())
                {
                    SupportMultipleThreads = true,
                    Breakpoints = this.breakpointsController.Breakpoints,
                    Logpoints = this.logpointsController.Logpoints,
                    ServiceNameLookup = allServices.ToImmutableDictionary(s => s.Id, s => s.Name),
                    EventNameLookup = allServices.SelectMany(s => s.Events).ToImmutableDictionary(e => e.Id, e => e.Name)
                };
                this.debugHost.ThreadAdded += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadAdded, this, CreateThreadEventArgs(e.Thread));
                    // The first thread added becomes active. A later thread takes over only when
                    // the current active thread has stopped, so a running active thread keeps
                    // focus.
                    if (this.ActiveThread is null || this.ActiveThread.IsStopped)
                    {
                        SetActiveThread(e.Thread);
                    }
                };
                this.debugHost.ThreadStarted += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadStarted, this, CreateThreadEventArgs(e.ThreadInfo));
                    // Only the active thread drives the periodic update timer. Events for other
                    // threads are forwarded but leave the timer alone.
                    if (e.ThreadInfo == this.ActiveThread)
                    {
                        this.infoUpdateTimer.Start();
                    }
                };
                this.debugHost.ThreadStopped += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadStopped, this, CreateThreadEventArgs(e.ThreadInfo));
                    if (e.ThreadInfo == this.ActiveThread)
                    {
                        this.infoUpdateTimer.Stop();
                    }
                };
                this.debugHost.ThreadPaused += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadPaused, this, CreateThreadEventArgs(e.ThreadInfo));
                    if (e.ThreadInfo == this.ActiveThread)
                    {
                        this.infoUpdateTimer.Stop();
                    }
                };
                this.debugHost.ThreadResumed += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadResumed, this, CreateThreadEventArgs(e.ThreadInfo));
                };
                this.debugHost.ThreadFinished += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadFinished, this, new()
                    {
                        ThreadInfo = e.ThreadInfo,
                        IsActiveThread = this.ActiveThread == e.ThreadInfo,
                        Result = e.Result
                    });
                    if (e.ThreadInfo == this.ActiveThread)
                    {
                        this.infoUpdateTimer.Stop();
                    }
                };
                this.debugHost.ThreadUncaughtException += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ThreadUncaughtException, this, new()
                    {
                        ThreadInfo = e.ThreadInfo,
                        IsActiveThread = this.ActiveThread == e.ThreadInfo,
                        ProcessId = e.ProcessId,
                        FunctionId = e.FunctionId,
                        FunctionLog = e.FunctionLog,
                        Exception = e.Exception
                    });
                };
                this.debugHost.ThreadNextStatement += (_, e) =>
                {
                    // Each statement executed by the active thread pushes an immediate update, in
                    // addition to the timer ticks.
                    if (e.ThreadInfo == this.ActiveThread)
                    {
                        NotifyInfoUpdate();
                    }
                };
                this.debugHost.TraceLogOccurred += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(TraceLog, this, new TraceLogEventArgs
                    {
                        Location = e.ComponentId,
                        Message = e.Message
                    });
                };
                this.debugHost.ServiceStarting += (_, e) =>
                {
                    // ServiceStarting exposes its thread info as Thread rather than ThreadInfo,
                    // but it maps to the same service id and name.
                    UIHelpers.RaiseEventHandlerOnUIThread(ServiceStarting, this, CreateServiceEventArgs(e.Thread));
                };
                this.debugHost.ServiceStarted += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ServiceStarted, this, CreateServiceEventArgs(e.ThreadInfo));
                };
                this.debugHost.ServiceStartFailed += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ServiceStartFailed, this, new ServiceFailedEventArgs
                    {
                        ServiceId = e.ThreadInfo.ServiceId,
                        ServiceName = e.ThreadInfo.ServiceName,
                        Exception = e.Exception
                    });
                };
                this.debugHost.ServiceStopping += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ServiceStopping, this, CreateServiceEventArgs(e.ThreadInfo));
                };
                this.debugHost.ServiceStopped += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ServiceStopped, this, CreateServiceEventArgs(e.ThreadInfo));
                };
                this.debugHost.ServiceStopFailed += (_, e) =>
                {
                    UIHelpers.RaiseEventHandlerOnUIThread(ServiceStopFailed, this, new ServiceFailedEventArgs
                    {
                        ServiceId = e.ThreadInfo.ServiceId,
                        ServiceName = e.ThreadInfo.ServiceName,
                        Exception = e.Exception
                    });
                };

                // This is set only after every handler is subscribed. IsServiceActive and
                // IsServiceRunning rely on it to avoid touching a null debugHost.
                IsDebuggerAttached = true;

                UIHelpers.RaiseEventHandlerOnUIThread(Attached, this);
            }
            catch (Exception ex)
            {
                // Failures raised through reflection arrive wrapped, so the inner message is shown
                // to the user instead of the wrapper's generic one.
                var errorMessage = ex is TargetInvocationException && ex.InnerException is not null
                    ? ex.InnerException.Message
                    : ex.Message;
                UIHelpers.RaiseEventHandlerOnUIThread(AttachFailed, this, new AttachFailedEventArgs { AttachErrors = errorMessage });
                // Rethrowing faults the compile task. The exit continuation still runs, because
                // ContinueWith ignores the outcome.
                throw;
            }
        }

        /// <summary>
        /// If the Info Update event handler is not null, raise it.
        /// </summary>
        private void NotifyInfoUpdate()
        {
            // With no subscribers, nothing is marshalled to the UI thread on each timer tick.
            if (InfoUpdate is not null)
            {
                // Before any thread is active, DebugHost.UnstartedThreadInfo is used, so
                // ActiveThreadInfo is never null.
                UIHelpers.RaiseEventHandlerOnUIThread(InfoUpdate, this, new()
                {
                    ActiveThreadInfo = this.ActiveThread ?? DebugHost.UnstartedThreadInfo
                });
            }
        }

        /// <summary>
        /// IsActiveThread is decided when the event is raised, by reference comparison with the
        /// current active thread.
        /// </summary>
        private ThreadEventArgs CreateThreadEventArgs(IProcessThreadInfo threadInfo) =>
            new()
            {
                ThreadInfo = threadInfo,
                IsActiveThread = this.ActiveThread == threadInfo
            };

        internal static ServiceEventArgs CreateServiceEventArgs(IServiceThreadInfo e) =>
            new()
            {
                ServiceId = e.ServiceId,
                ServiceName = e.ServiceName,
            };
        #endregion
    }
}
