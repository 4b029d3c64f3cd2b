using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Runtime.Api;
using ProcessThread = Lanmeno.IxnoTo.Api.Debug.ProcessThread;
using Service = Lanmeno.IxnoTo.Api.Model.Service;

namespace Lanmeno.IxnoTo.UI.Debug;

/// <summary>
/// Handles the debug mode in which the Beltaro component (either a process or a service) is compiled and the designer
/// can start it in the compiled state, with the ability to interact with its debugger.
/// </summary>
internal sealed class ComponentDebugController
{
    /// <summary>
    /// The length of time to wait for the debug host to stop after initiating the exit of debug mode, before UI
    /// notification events are raised.
    /// </summary>
    private static readonly TimeSpan ExitDebugModeTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<IEnumerable<BeltaroPackage>> getPackagesInUse;
    private readonly BreakpointsController breakpointsController;
    private readonly LogpointsController logpointsController;

    private DateTime debugStartTime;

    private ProcessBase? process;
    private Service? service;

    private Task? compileTask;
    private DebugHost? debugHost;
    private ProcessThread? processThread;
    private ServiceThread? serviceThread;

    private readonly System.Timers.Timer infoUpdateTimer;
    private string? buildFolderPath;
    private CancellationTokenSource? compilerCancellationTokenSource;

    /// <summary>
    /// Initialises a new instance of the <see cref="ComponentDebugController"/> class.
    /// </summary>
    /// <param name="getPackagesInUse">
    /// A function that returns the collection of packages referenced by the component being debugged.
    /// </param>
    /// <param name="breakpointsController">The controller for component breakpoints.</param>
    /// <param name="logpointsController">The controller for component logpoints.</param>
    public ComponentDebugController(Func<IEnumerable<BeltaroPackage>> getPackagesInUse,
        BreakpointsController breakpointsController, LogpointsController logpointsController)
    {
        this.getPackagesInUse = getPackagesInUse;
        this.breakpointsController = breakpointsController;
        this.logpointsController = logpointsController;

        // Ticks once a second. It is started when the process thread starts or resumes and stopped
        // when that thread pauses or stops, or when debug mode exits.
        infoUpdateTimer = new() { Interval = 1000 };
        infoUpdateTimer.Elapsed += InfoUpdateTimer_Elapsed;
    }


    // DEBUG MODE
    #region DEBUG MODE SPECIFIC MEMBERS

    /// <summary>
    /// An event that is raised when the debugger is ready to attach and debug mode has been entered for a specific
    /// component.
    /// </summary>
    public event OnDebugModeEntered? DebugModeEntered;
    /// <summary>
    /// An event that is raised some time after a request has been made by the UI to stop the debugger. By the time
    /// this event is raised the request to stop the debugger will not have completed but it is guaranteed to return
    /// successfully.
    /// This may also be raised when the debugger has requested a stop without the UI initiating the exit of debug
    /// mode, for example when a process threw an unhandled exception.
    /// </summary>
    public event OnDebugModeExiting? DebugModeExiting;
    /// <summary>
    /// An event that is raised when the debugger has attempted to stop fully, either because the UI requested it or
    /// the debugger requested it.
    /// </summary>
    public event OnDebugModeExited? DebugModeExited;

    /// <summary>
    /// An event that is raised when the debugger has started compiling.
    /// </summary>
    public event OnCompileStarted? CompileStarted;
    /// <summary>
    /// An event that is raised when the debugger has finished compiling.
    /// </summary>
    public event OnCompileFinished? CompileFinished;

    /// <summary>
    /// An event that is raised when the debugger has started attempting to attach to the component.
    /// </summary>
    public event OnAttachStarted? AttachStarted;
    /// <summary>
    /// An event that is raised when the debugger attaches to the component.
    /// </summary>
    public event OnAttached? Attached;
    /// <summary>
    /// An event that is raised when the debugger fails to attach to the component with errors.
    /// </summary>
    public event OnAttachFailed? AttachFailed;

    /// <summary>
    /// Starts the designer in debug mode with the given process.
    /// </summary>
    /// <param name="processToDebug">The process to debug.</param>
    public void StartEnterDebugModeForProcess(ProcessBase processToDebug)
    {
        InitializeForProcess(processToDebug);
        DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        // The process wrapper is passed on as the item to compile, and every service in the
        // solution is passed so the host can look up service and event names by id.
        StartEnterDebugMode(new(process!), processToDebug.DomainItem.GetSolution().AllServices);
    }

    /// <summary>
    /// Starts the designer in debug mode with the given service.
    /// </summary>
    /// <param name="serviceToDebug">The service to debug.</param>
    public void StartEnterDebugModeForService(Service serviceToDebug)
    {
        InitializeForService(serviceToDebug);
        DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        StartEnterDebugMode(new(service!), serviceToDebug.DomainItem.GetSolution().AllServices);
    }

    /// <summary>
    /// Starts the process to exit the debugger.
    /// </summary>
    public void StartExitDebugMode()
    {
        DesignerAnalyticsDebugging.DebugModeExit(DesignerAnalyticsClient.Log, DateTime.Now.Subtract(debugStartTime),
            GetAnalyticsDebugType());

        // The analytics exit is logged before this guard, so a repeated call while a stop is in
        // progress is still recorded, but only the first call performs the shutdown.
        if (IsStopping) return;
        IsStopping = true;

        UIHelpers.RaiseEventOnUIThread(DebugModeExiting);

        infoUpdateTimer.Stop();

        // Cancelling stops a compile task that has not started yet and makes the task skip
        // attaching if compilation finishes after this point. The source is cleared so a later
        // entry into debug mode creates a fresh one.
        compilerCancellationTokenSource!.Cancel();
        compilerCancellationTokenSource = null;

        // The cleanup is chained onto compileTask so the debug host and build folder are only
        // touched after compile and attach have ended, whether they finished, faulted or were
        // cancelled. The wait is capped at ExitDebugModeTimeout, so DebugModeExited can be raised
        // while that continuation is still running; if compileTask is null, nothing is disposed or
        // deleted here.
        Task.Factory.StartNew(() =>
        {
            try
            {
                // Captured before the wait because the finally block clears debugHost, and the
                // continuation may run after that has happened.
                var currentDebugHost = debugHost;
                // The folder and task are captured too, since a later session may replace them
                // before this continuation runs.
                var currentBuildFolderPath = buildFolderPath;
                var currentCompileTask = compileTask;
                currentCompileTask?.ContinueWith(_ =>
                {
                    if (compileTask == currentCompileTask) IsDebuggerAttached = false;
                    if (currentDebugHost != null)
                    {
                        currentDebugHost.StopAllThreads();
                        currentDebugHost.Dispose();
                    }

                    // The folder is deleted only after the host is disposed, since the host was
                    // created from the assembly compiled into this folder.
                    Directory.Delete(currentBuildFolderPath!, true);
                }).Wait(ExitDebugModeTimeout);
            }
            finally
            {
                // These resets run even if the wait times out or the continuation throws, so the
                // controller can always enter debug mode again and the UI always receives
                // DebugModeExited.
                compileTask = null;
                debugHost = null;
                IsStopping = false;
                IsDebugging = false;
                IsDebuggerAttached = false;

                UIHelpers.RaiseEventOnUIThread(DebugModeExited);
            }
        });
    }

    #endregion
    // DEBUG MODE


    // DEBUG EXECUTION
    #region DEBUG EXECUTION MEMBERS

    /// <summary>
    /// An event that is raised when the debugged process has started.
    /// </summary>
    public event OnProcessStarted? ProcessStarted;
    /// <summary>
    /// An event that is raised when the debugged service has started.
    /// </summary>
    public event OnServiceStarted? ServiceStarted;
    /// <summary>
    /// An event that is raised when the debugged process has stopped.
    /// </summary>
    public event OnProcessStopped? ProcessStopped;
    /// <summary>
    /// An event that is raised when the debugged process has paused.
    /// </summary>
    public event OnProcessPaused? ProcessPaused;
    /// <summary>
    /// An event that is raised when the debugged process has finished.
    /// </summary>
    public event OnProcessFinished? ProcessFinished;
    /// <summary>
    /// An event that is raised when the debugged process has thrown an unhandled exception.
    /// </summary>
    public event OnProcessUncaughtException? ProcessUncaughtException;

    /// <summary>
    /// An event that is raised when a request has been made by the UI to stop the debugger.
    /// </summary>
    public event OnStopping? Stopping;

    /// <summary>
    /// A periodic event that will likely be raised while the component is running while the debugger is attached, or
    /// when the debugger is paused. May be slightly out of date depending on when this event is fired. Will not be
    /// raised before the debugger has attached or after the component has finished being debugged.
    /// </summary>
    public event OnInfoUpdate? InfoUpdate;

    /// <summary>
    /// An event that is raised when the debugger has logged a trace statement.
    /// </summary>
    public event OnTraceLog? TraceLog;

    /// <summary>
    /// An event that is raised when a service event has fired in the service debugger.
    /// </summary>
    public event OnServiceEventFire? ServiceEventFired;
    /// <summary>
    /// An event that is raised when a service event has been rejected in the service debugger.
    /// </summary>
    public event OnServiceEventRejected? ServiceEventRejected;
    /// <summary>
    /// An event that is raised when a service pause has been requested in the service debugger.
    /// </summary>
    public event OnServicePauseRequested? ServicePauseRequested;

    /// <summary>
    /// An event that is raised when the debugger is starting a service.
    /// </summary>
    public event OnServiceStarting? ServiceStarting;
    /// <summary>
    /// An event that is raised when a service has failed to start while debugging.
    /// </summary>
    public event OnServiceStartFailed? ServiceStartFailed;
    /// <summary>
    /// An event that is raised when a service has stopped while debugging.
    /// </summary>
    public event OnServiceStopped? ServiceStopped;
    /// <summary>
    /// An event that is raised when a service has failed to stop while debugging.
    /// </summary>
    public event OnServiceStopFailed? ServiceStopFailed;

    /// <summary>
    /// Tells the debugger to start its component.
    /// </summary>
    /// <param name="parameters">
    /// A collection of key/value pairs to use when starting the debugged component process.
    /// </param>
    public void Start(IReadOnlyDictionary<string, object>? parameters = null)
    {
        DesignerAnalyticsDebugging.DebugStart(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        if (IsDebuggingService)
        {
            UIHelpers.RaiseEventOnUIThread(ServiceStarting, service!.Name);
            debugHost!.StartServiceAsync(service.Id);
        }
        else
        {
            debugHost!.StartProcessAsync(process!.Id, parameters);
        }
    }

    /// <summary>
    /// Tells the debugger to stop its component.
    /// </summary>
    public void Stop()
    {
        DesignerAnalyticsDebugging.DebugStop(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        // Passing false keeps this call the same as when a process is being debugged; for a
        // service, the service is also stopped through the host.
        processThread?.Stop(false);
        if (IsDebuggingService) debugHost!.StopServiceAsync(service!.Id);

        // For a service the Stopping event carries serviceThread, which is only set after
        // ServiceStarting has fired.
        UIHelpers.RaiseEventOnUIThread(Stopping, IsDebuggingService ? serviceThread! : processThread!);
    }

    /// <summary>
    /// Tells the debugger to pause its component process.
    /// </summary>
    public void Pause()
    {
        DesignerAnalyticsDebugging.DebugPause(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        // A process thread wins over a service thread when both exist, so while debugging a
        // service, pause applies to a process thread that has been added if there is one.
        if (processThread != null)
        {
            processThread.Pause();
        }
        else
        {
            serviceThread!.Pause();
        }
    }

    /// <summary>
    /// Tells the debugger to resume its component process.
    /// </summary>
    public void Resume()
    {
        DesignerAnalyticsDebugging.DebugResume(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        // The timer restarts here because ThreadPaused stopped it; the same applies after
        // StepOver. StepInto does not restart it.
        processThread!.Resume();
        infoUpdateTimer.Start();
    }

    /// <summary>
    /// Tells the debugger to step over the next scripting statement in its component.
    /// </summary>
    public void StepOver()
    {
        DesignerAnalyticsDebugging.DebugStepOver(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        processThread!.StepOver();
        infoUpdateTimer.Start();
    }

    /// <summary>
    /// Tells the debugger to step into the next scripting statement in its component.
    /// </summary>
    public void StepInto()
    {
        DesignerAnalyticsDebugging.DebugStepInto(DesignerAnalyticsClient.Log, GetAnalyticsDebugType());

        processThread!.StepInto();
    }

    #endregion
    // DEBUG EXECUTION


    // GENERAL
    #region GENERAL MEMBERS

    public delegate void OnDebugModeEntered(DebugModeEnteredArgs args);
    public delegate void OnDebugModeExiting();
    public delegate void OnDebugModeExited();
    public delegate void OnCompileStarted(bool compilingService);
    public delegate void OnCompileFinished(bool compiled, ProcessBase? process, string? compileErrors);
    public delegate void OnAttachStarted();
    public delegate void OnAttached(IProcessThreadInfo threadInfo, ProcessBase? process);
    public delegate void OnAttachFailed(string? attachErrors);
    public delegate void OnProcessStarted(IProcessThreadInfo threadInfo);
    public delegate void OnServiceStarted(IServiceThreadInfo threadInfo);
    public delegate void OnProcessStopped(IProcessThreadInfo threadInfo);
    public delegate void OnProcessPaused(IProcessThreadInfo threadInfo);
    public delegate void OnProcessFinished(IProcessThreadInfo threadInfo, string result);
    public delegate void OnProcessUncaughtException(IProcessThreadInfo threadInfo, string? processId,
        string? functionId, IReadOnlyList<string>? functionLog, Exception exception);
    public delegate void OnStopping(IThreadInfo threadInfo);
    public delegate void OnInfoUpdate(IProcessThreadInfo threadInfo);
    public delegate void OnTraceLog(string traceLogLocation, string message);
    public delegate void OnServiceEventFire(string eventName, DateTime fireTime);
    public delegate void OnServiceEventRejected(string eventName, DateTime rejectTime);
    public delegate void OnServicePauseRequested(string serviceName);
    public delegate void OnServiceStarting(string serviceName);
    public delegate void OnServiceStartFailed(string serviceName, Exception exception);
    public delegate void OnServiceStopped(string serviceName);
    public delegate void OnServiceStopFailed(string serviceName, Exception exception);

    /// <summary>
    /// Gets a value indicating whether the designer is currently in debug mode, meaning the compiled state is active.
    /// </summary>
    public bool IsDebugging { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the component in debug mode is a service, rather than a process.
    /// </summary>
    public bool IsDebuggingService => service is not null;

    /// <summary>
    /// Gets a value indicating whether the debugger is attached to the debugged component.
    /// </summary>
    public bool IsDebuggerAttached { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the debugger is currently in the process of stopping.
    /// </summary>
    public bool IsStopping { get; private set; }

    /// <summary>
    /// Represents simple event data for entering the debugger's debug mode.
    /// </summary>
    public sealed class DebugModeEnteredArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DebugModeEnteredArgs"/> class.
        /// </summary>
        /// <param name="debuggedItem">The item being debugged.</param>
        public DebugModeEnteredArgs(UIItem debuggedItem)
        {
            DebuggedItem = debuggedItem;
        }

        /// <summary>
        /// Gets the item being debugged. May be a process or a service.
        /// </summary>
        public UIItem DebuggedItem { get; }

        /// <summary>
        /// Gets a value indicating whether the component being debugged is a process, rather than a service.
        /// </summary>
        public bool IsDebuggingProcess => DebuggedItem is ProcessBase;
    }

    /// <summary>
    /// Represents options for compiling the Beltaro component to debug.
    /// </summary>
    private sealed class CompileOptions
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CompileOptions"/> class.
        /// </summary>
        /// <param name="itemToCompile">The item being compiled.</param>
        public CompileOptions(UIItem itemToCompile)
        {
            ItemToCompile = itemToCompile;
        }

        /// <summary>
        /// Gets the item being compiled.
        /// </summary>
        public UIItem ItemToCompile { get; }

        /// <summary>
        /// Gets a value indicating whether the component being compiled is a service, rather than a process.
        /// </summary>
        public bool IsService => ItemToCompile is Service;
    }

    /// <summary>
    /// Stores data about the debugger and its current state.
    /// </summary>
    private void InitializeForProcess(ProcessBase processToDebug)
    {
        process = processToDebug;
        service = null;
    }

    /// <summary>
    /// Stores data about the debugger and its current state.
    /// </summary>
    private void InitializeForService(Service serviceToDebug)
    {
        service = serviceToDebug;
        process = null;
    }

    /// <summary>
    /// Triggers the compiling of the debugged component and the debugging of the compiled state..
    /// </summary>
    /// <param name="compileOptions">The component to compile.</param>
    /// <param name="allServices">
    /// A collection of all of the services referenced by the component being compiled.
    /// </param>
    private void StartEnterDebugMode(CompileOptions compileOptions, IEnumerable<Domain.Service> allServices)
    {
        // The flag is set and DebugModeEntered is raised before compiling starts, so the UI
        // switches to debug mode while compilation runs in the background.
        IsDebugging = true;
        debugStartTime = DateTime.Now;

        compilerCancellationTokenSource = new();

        RaiseDebugModeEnteredEvent(compileOptions);

        InitiateBuildFolder();

        // The token is taken into a local so the task keeps checking this session's token even
        // after StartExitDebugMode clears the field.
        var currentCompilerCancellationToken = compilerCancellationTokenSource.Token;
        // Any exception from compile or attach has already been reported to the UI by those
        // methods and is rethrown, so it faults this task; the exit continuation runs whether the
        // task faulted or not.
        compileTask = Task.Factory.StartNew(() =>
        {
            var assemblyPath = CompileSolution(compileOptions);

            // The check sits between compile and attach so that an exit requested during a long
            // compile does not go on to create a debug host for a session that is already being
            // torn down.
            currentCompilerCancellationToken.ThrowIfCancellationRequested();

            AttachDebugger(assemblyPath, allServices);
        }, currentCompilerCancellationToken);
    }

    /// <summary>
    /// Raises the event to trigger the WPF compoments to switch to debug mode.
    /// </summary>
    /// <param name="compileOptions">The compile options for the entity in debug mode.</param>
    private void RaiseDebugModeEnteredEvent(CompileOptions compileOptions)
    {
        UIHelpers.RaiseEventOnUIThread(DebugModeEntered, new DebugModeEnteredArgs(compileOptions.ItemToCompile));
    }

    private string CompileSolution(CompileOptions compileOptions)
    {
        DesignerAnalyticsCompiling.CompileStarted(DesignerAnalyticsClient.Log);
        var compileStopwatch = new Stopwatch();
        compileStopwatch.Start();

        try
        {
            RaiseCompileStartedEvent(compileOptions);
            string assemblyPath = Compile(compileOptions);
            compileStopwatch.Stop();
            RaiseCompileFinishedEventForSuccessfulCompile(compileOptions);
            DesignerAnalyticsCompiling.CompileSuccess(DesignerAnalyticsClient.Log, compileStopwatch.Elapsed);
            return assemblyPath;
        }
        catch (Exception x)
        {
            UIHelpers.RaiseEventOnUIThread(CompileFinished, false, null, x.ExtractAllExceptionText());
            DesignerAnalyticsCompiling.CompileError(DesignerAnalyticsClient.Log, x);
            throw;
        }
    }

    private void AttachDebugger(string assemblyPath, IEnumerable<Domain.Service> allServices)
    {
        try
        {
            UIHelpers.RaiseEventOnUIThread(AttachStarted);

            debugHost = new(assemblyPath, getPackagesInUse())
            {
                Breakpoints = breakpointsController.Breakpoints,
                Logpoints = logpointsController.Logpoints,
                ServiceNameLookup = allServices.ToImmutableDictionary(s => s.Id, s => s.Name),
                EventNameLookup = allServices.SelectMany(s => s.Events).ToImmutableDictionary(e => e.Id, e => e.Name),
                DebuggedServiceForSimpleDebugging = IsDebuggingService ? service!.DomainItem : null
            };
            // Only the first thread added becomes the debugged process thread; later threads, such
            // as those started by services, are ignored by the handlers below, which compare
            // against it.
            debugHost.ThreadAdded += (_, e) => processThread ??= e.Thread;
            debugHost.ThreadStarted += (_, e) =>
            {
                if (e.ThreadInfo == processThread)
                {
                    UIHelpers.RaiseEventOnUIThread(ProcessStarted, e.ThreadInfo);
                    infoUpdateTimer.Start();
                }
            };
            debugHost.ThreadPaused += (_, e) =>
            {
                if (e.ThreadInfo == processThread)
                {
                    infoUpdateTimer.Stop();
                    UIHelpers.RaiseEventOnUIThread(ProcessPaused, e.ThreadInfo);
                }
            };
            debugHost.ThreadFinished += (_, e) =>
            {
                if (e.ThreadInfo == processThread)
                {
                    UIHelpers.RaiseEventOnUIThread(ProcessFinished, e.ThreadInfo, e.Result);
                }
            };
            debugHost.ThreadStopped += (_, e) =>
            {
                if (e.ThreadInfo == processThread)
                {
                    infoUpdateTimer.Stop();
                    // Clearing the thread lets the next ThreadAdded set a new process thread when
                    // the component is started again, and makes GetThreadInfo fall back to the
                    // unstarted thread info.
                    processThread = null;
                    UIHelpers.RaiseEventOnUIThread(ProcessStopped, e.ThreadInfo);

                    // Try and clean up in-case of hanging connections
                    if (!IsDebuggingService) debugHost.StopAllThreads();
                }
            };
            // Unlike the other thread handlers this is not filtered by processThread, so an
            // uncaught exception on any thread is reported.
            debugHost.ThreadUncaughtException += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ProcessUncaughtException, e.ThreadInfo, e.ProcessId, e.FunctionId,
                    e.FunctionLog, e.Exception);
            // The latest service thread to start is the one used by Pause and by the Stopping
            // event.
            debugHost.ServiceStarting += (_, e) => serviceThread = e.Thread;
            debugHost.ServiceStarted += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ServiceStarted, e.ThreadInfo);
            debugHost.ServiceStartFailed += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ServiceStartFailed, e.ThreadInfo.ServiceName, e.Exception);
            debugHost.ServiceStopped += (_, e) =>
            {
                UIHelpers.RaiseEventOnUIThread(ServiceStopped, e.ThreadInfo.ServiceName);

                // Try and clean up in-case of hanging connections
                if (IsDebuggingService) debugHost.StopAllThreads();
            };
            debugHost.ServiceStopFailed += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ServiceStopFailed, e.ThreadInfo.ServiceName, e.Exception);
            debugHost.ServicePauseRequested += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ServicePauseRequested, e.ThreadInfo.ServiceName);
            debugHost.ServiceEventFired += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ServiceEventFired, e.EventName, e.DateTime);
            debugHost.ServiceEventRejected += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(ServiceEventRejected, e.EventName, e.DateTime);
            debugHost.TraceLogOccurred += (_, e) =>
                UIHelpers.RaiseEventOnUIThread(TraceLog, e.ComponentId, e.Message);

            // Set only after every handler is registered, so no host event can arrive unhandled
            // once the UI treats the debugger as attached.
            IsDebuggerAttached = true;
            UIHelpers.RaiseEventOnUIThread(Attached, GetThreadInfo(), IsDebuggingService ? null : process);
        }
        catch (Exception ex)
        {
            // When the host constructor fails through reflection, the useful message is on the
            // inner exception; otherwise the outer message is used.
            var errorMessage = ex is TargetInvocationException && ex.InnerException != null
                ? ex.InnerException.Message
                : ex.Message;

            UIHelpers.RaiseEventOnUIThread(AttachFailed, errorMessage);

            // Rethrown so compileTask faults, which the exit path then observes.
            throw;
        }
    }

    private void RaiseCompileStartedEvent(CompileOptions compileOptions)
    {
        if (compileOptions.IsService)
        {
            UIHelpers.RaiseEventOnUIThread(CompileStarted, true);
        }
        else
        {
            UIHelpers.RaiseEventOnUIThread(CompileStarted, false);
        }
    }

    private void RaiseCompileFinishedEventForSuccessfulCompile(CompileOptions compileOptions)
    {
        if (compileOptions.IsService)
        {
            UIHelpers.RaiseEventOnUIThread(CompileFinished, true, null, string.Empty);
        }
        else
        {
            UIHelpers.RaiseEventOnUIThread(CompileFinished, true, process, string.Empty);
        }
    }

    private string Compile(CompileOptions compileOptions)
    {
        var compiler = Resolver.Get<ICompiler>();
        var compilerParams = new CompilerParams(
            new CompilerClient((compileOptions.IsService
                ? ((Service)compileOptions.ItemToCompile).DomainItem.GetSolution()
                : ((ProcessBase)compileOptions.ItemToCompile).DomainItem.GetSolution())),
            buildFolderPath!,
            ImmutableDictionary<string, object>.Empty,
            Resolver.Get<ITypeReferenceFactory>(),
            Debugger.IsAttached);
        if (compileOptions.IsService)
        {
            return compiler.CompileService(compileOptions.ItemToCompile.Id, compilerParams);
        }
        else
        {
            return compiler.CompileProcess(compileOptions.ItemToCompile.Id, compilerParams);
        }
    }

    /// <summary>
    /// This runs on a timer thread, not the UI thread, which is why the event is marshalled back to
    /// the UI.
    /// </summary>
    private void InfoUpdateTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        IThreadInfo? threadInfo = null;
        try
        {
            // A failure here is treated as transient: the tick is skipped and the next one, a
            // second later, tries again.
            threadInfo = GetThreadInfo();
        }
        catch
        {
            // Ignore errors - we will just keep retrying until we succeed and then the UI will update.
        }

        if (threadInfo != null)
        {
            UIHelpers.RaiseEventOnUIThread(InfoUpdate, threadInfo);
        }
    }

    /// <summary>
    /// Initiates a new temporary folder to use for the compiled applications and services when in debug mode.
    /// </summary>
    private void InitiateBuildFolder()
    {
        // A new GUID per session gives every debug session its own folder, so a folder still being
        // deleted from a previous session does not clash with the new build.
        buildFolderPath = Path.Combine(Path.GetTempPath(), $"Beltaro_Compiler_{Guid.NewGuid():N}");
        Directory.CreateDirectory(buildFolderPath);
    }

    /// <summary>
    /// Before a process thread exists, and after it stops, this returns the host's placeholder
    /// info, so Attached and InfoUpdate always get a value.
    /// </summary>
    private IProcessThreadInfo GetThreadInfo() => processThread ?? DebugHost.UnstartedThreadInfo;

    private DesignerAnalyticsDebugging.DebugType GetAnalyticsDebugType()
    {
        if (service is not null) return DesignerAnalyticsDebugging.DebugType.Service;
        // An Event is a kind of process, so it is checked before the general process case; a
        // service takes priority over both.
        if (process is Event) return DesignerAnalyticsDebugging.DebugType.Event;
        return DesignerAnalyticsDebugging.DebugType.Process;
    }

    #endregion // GENERAL
}
