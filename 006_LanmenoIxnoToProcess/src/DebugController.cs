using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Lanmeno.Beltaro.Common.UI.Helpers;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.IxnoTo.API.Analytics;
using Lanmeno.IxnoTo.API.Debug;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>Controls the compiling and debugging of a process or service.</summary>
    public class DebugController : IDebugEventsHandler
    {
        /// <summary>
        /// Represents a delegate for starting and stopping debugging.
        /// </summary>
        /// <param name="processToDebug">The process to debug.</param>
        public delegate void OnDebugModeEntered(ProcessBase processToDebug);

        /// <summary>
        /// Represents a delegate to raise when compilation is completed.
        /// </summary>
        public delegate void OnCompileFinished(bool compiled, ProcessBase process, string compileErrors);

        /// <summary>
        /// Represents a delegate to raise when compilation starts.
        /// </summary>
        public delegate void OnCompileStarted(bool compilingService);

        /// <summary>
        /// Represents a delegate to raise when process attach begins.
        /// </summary>
        public delegate void OnDebuggerAttachStarted();

        /// <summary>
        /// Represents a delegate to raise when the debugger successfully attaches to a process.
        /// </summary>
        public delegate void OnDebuggerAttached(DebugHost.DebuggerInfo debuggerInfo, ProcessBase process);

        /// <summary>
        /// Represents a delegate to raise when process attach fails.
        /// </summary>
        public delegate void OnDebuggerAttachFailed(string attachErrors);

        /// <summary>
        /// Represents a delegate to raise when debugging starts.
        /// </summary>
        public delegate void OnDebuggerStarted(DebugHost.DebuggerInfo debuggerInfo);

        /// <summary>
        /// Represents a delegate to raise when debugging stops.
        /// </summary>
        public delegate void OnDebuggerStopping(DebugHost.DebuggerInfo debuggerInfo);

        /// <summary>
        /// Represents a delegate to raise when debugging has stopped.
        /// </summary>
        public delegate void OnDebuggerStopped(DebugHost.DebuggerInfo debuggerInfo);

        /// <summary>
        /// Represents a delegate to raise when debug mode finishes.
        /// </summary>
        public delegate void OnDebugModeFinished();

        /// <summary>
        /// Represents a delegate to raise when debug mode is finishing.
        /// </summary>
        public delegate void OnDebugModeFinishing();

        /// <summary>
        /// Represents a delegate to raise after a set period of time has elapsed
        /// and debugger info needs updating.
        /// </summary>
        public delegate void OnDebuggerInfoUpdate(DebugHost.DebuggerInfo debuggerInfo);

        /// <summary>
        /// Represents a delegate to raise when a trace log is occurred.
        /// </summary>
        public delegate void OnTraceLog(string traceLogLocation, string message);

        /// <summary>
        /// Represents a delegate to raise when a service event is fired.
        /// </summary>
        public delegate void OnServiceEventFire(string eventName, DateTime fireTime);

        /// <summary>
        /// Represents a delegate to raise when exception occurs on a service event.
        /// </summary>
        public delegate void OnEventException(DebugHost.DebuggerInfo debuggerInfo);

        /// <summary>
        /// Represents a delegate to raise when a service is paused by the model.
        /// </summary>
        public delegate void OnServicePaused(string serviceName);

        /// <summary>
        /// Represents a delegate to raise when a service is starting.
        /// </summary>
        public delegate void OnServiceStarting(string serviceName);

        #region Fields
        /// <summary>
        /// The same key is written by SetData in this domain and read by GetData inside the debug
        /// domain, so both sides must use this exact string.
        /// </summary>
        private const string resolvePathKey = "ResolvePaths";

        // The main process to debug.
        private ProcessBase process;
        // The main service to debug.
        private Service service;
        // Helper for the debug app domain.
        private AppDomainHelper debugAppDomainManager;
        // Debug host created in the debug app domain.
        private DebugHost debugHost;
        // A timer used to update the debugger info whilst the debugger is running.
        private System.Timers.Timer infoUpdateTimer;
        // A directory in which to build the assembly.
        private string buildDir;
        // A token to allow compilation to be cancelled.
        private CancellationTokenSource compilerCancellationToken;
        #endregion

        #region Events
        /// <summary>Occurs when debug mode is entered.</summary>
        public event OnDebugModeEntered DebugModeEntered;

        /// <summary>Occurs when the compilation starts.</summary>
        public event OnCompileStarted CompileStarted;

        /// <summary>Occurs when the compilation finishes.</summary>
        public event OnCompileFinished CompileFinished;

        /// <summary>Occurs when the attaching of the debugger starts.</summary>
        public event OnDebuggerAttachStarted DebuggerAttachStarted;

        /// <summary>Occurs when the attaching of the debugger successfully finishes.</summary>
        public event OnDebuggerAttached DebuggerAttached;

        /// <summary>Occurs when the attaching of the debugger fails.</summary>
        public event OnDebuggerAttachFailed DebuggerAttachFailed;

        /// <summary>Occurs when the debugger starts.</summary>
        public event OnDebuggerStarted DebuggerStarted;

        /// <summary>Occurs when the debugger is stopping.</summary>
        public event OnDebuggerStopping DebuggerStopping;

        /// <summary>Occurs when the debugger has stopped.</summary>
        public event OnDebuggerStopped DebuggerStopped;

        /// <summary>Occurs when debug mode has finished.</summary>
        public event OnDebugModeFinished DebugModeFinished;

        /// <summary>Occurs when debug mode is finishing.</summary>
        public event OnDebugModeFinishing DebugModeFinishing;

        /// <summary>Occurs after enough time has passed since the last update.</summary>
        public event OnDebuggerInfoUpdate DebuggerInfoUpdate;

        /// <summary>Occurs when a trace log is occurred.</summary>
        public event OnTraceLog TraceLog;

        /// <summary>Occurs when a service event has fired.</summary>
        public event OnServiceEventFire ServiceEventFired;

        /// <summary>Occurs when an error occurs with a service event.</summary>
        public event OnEventException ServiceEventException;

        /// <summary>Occurs when a service is paused by the model.</summary>
        public event OnServicePaused ServicePaused;

        /// <summary>Occurs when a service is starting.</summary>
        public event OnServiceStarting ServiceStarting;
        #endregion

        #region Construction / Destruction
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugController"/> class.
        /// </summary>
        public DebugController()
        {
            // The timer is created stopped. It only starts once the debugger reports it has
            // started, or on Resume and StepOver.
            DebugMode = false;
            process = null;
            infoUpdateTimer = new System.Timers.Timer();
            infoUpdateTimer.Interval = 1000;
            infoUpdateTimer.Elapsed += infoUpdateTimer_Elapsed;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets whether the debugger is in debugging mode.
        /// </summary>
        public bool DebugMode { get; private set; }

        /// <summary>
        /// Command to compile a process.
        /// </summary>
        public Func<ProcessBase, string, string> CompileProcess { get; set; }

        /// <summary>
        /// Command to compile a service.
        /// </summary>
        public Func<Service, string, string> CompileService { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// This sets process and clears service. Start uses service being null to choose the
        /// process path.
        /// </summary>
        public void EnterDebugModeForProcess(ProcessBase processToDebug)
        {
            InitializeForProcess(processToDebug);
            EnterDebugMode(CompileOptions.CreateForProcess(process, CompileProcess));
        }

        public void EnterDebugModeForService(Service serviceToDebug)
        {
            InitializeForService(serviceToDebug);
            EnterDebugMode(CompileOptions.CreateForService(service, CompileService));
        }

        /// <summary>
        /// DebugModeFinishing is raised before teardown and DebugModeFinished after it, so
        /// subscribers see the whole shutdown between the two.
        /// </summary>
        public void ExitDebugMode()
        {
            // Raise DebugModeFinishing event.
            UIHelpers.RaiseEventOnUIThread(DebugModeFinishing);

            // The timer is stopped before the host is disposed so that refresh ticks stop with the
            // session.
            infoUpdateTimer.Stop();

            // Shut down on a background thread in case something is loading on the main thread.
            Task.Factory.StartNew(() =>
            {
                // If we have created an app domain..
                if (debugHost != null)
                {
                    // Dispose of debug helper and app domain manager.
                    debugHost.Dispose();
                    // The host lives in the debug domain, so it is disposed before the domain
                    // manager that owns that domain.
                    debugHost = null;
                    debugAppDomainManager.Dispose();
                    debugAppDomainManager = null;
                }

                // Runs whether or not a host was created, so a session that failed to compile
                // still removes its temp folder.
                ResetBuildDirectory();

                // Debug mode is no longer active.
                DebugMode = false;

                // Kill the compilation process.
                if (compilerCancellationToken != null)
                {
                    // The token is not passed to the compile delegates, so a compile in progress
                    // runs to the end. Cancelling only stops the attach that would follow it, or
                    // stops the task from starting.
                    compilerCancellationToken.Cancel();
                    compilerCancellationToken = null;
                }

                UIHelpers.RaiseEventOnUIThread(DebugModeFinished);
            });
        }

        /// <summary>
        /// Valid only while a debug host exists. debugHost is null before attach and after exit.
        /// </summary>
        public bool TryGetValue(string id, out DebugValue debugValue)
        {
            return debugHost.TryGetValue(id, out debugValue);
        }

        public bool TryGetValue(string id, Queue<string> route, out DebugValue debugValue)
        {
            return debugHost.TryGetValue(id, route, out debugValue);
        }

        /// <summary>
        /// The current breakpoint and logpoint sets are sent at start so they apply from the first
        /// step. Parameters are used only for processes and ignored for services.
        /// </summary>
        public void Start(IDictionary<string, object> parameters = null)
        {
            if (service != null)
            {
                UIHelpers.RaiseEventOnUIThread(ServiceStarting, service.Name);
                debugHost.StartService(service.Id, service.Name, breakpoints, logpoints);
            }
            else
            {
                debugHost.StartProcess(process.Id, breakpoints, logpoints, parameters);
            }
        }

        public void Stop()
        {
            debugHost.Stop(false);
            // The info is read after the stop request, so subscribers see the state that follows
            // it.
            UIHelpers.RaiseEventOnUIThread(DebuggerStopping, debugHost.GetDebuggerInfo());
        }

        public void Pause()
        {
            debugHost.Pause();
        }

        public void Resume()
        {
            debugHost.Resume();
            // This restarts the periodic refresh that DebuggerHasStopped halts.
            infoUpdateTimer.Start();
        }

        public void StepOver()
        {
            debugHost.StepOver();
            infoUpdateTimer.Start();
        }

        public void StepInto()
        {
            debugHost.StepInto();
        }

        public DebugHost.DebuggerInfo GetDebuggerInfo()
        {
            return debugHost.GetDebuggerInfo();
        }

        public void DebuggerHasStarted(DebugHost.DebuggerInfo debuggerInfo)
        {
            UIHelpers.RaiseEventOnUIThread(DebuggerStarted, debuggerInfo);

            // The refresh starts only after subscribers have been told the debugger started.
            infoUpdateTimer.Start();
        }

        public void DebuggerHasStopped(DebugHost.DebuggerInfo debuggerInfo)
        {
            // The timer stops before DebuggerStopped is raised, so no tick reports state after the
            // stop.
            infoUpdateTimer.Stop();

            UIHelpers.RaiseEventOnUIThread(DebuggerStopped, debuggerInfo);
        }

        // This method is called via a method invocation proxy.
        void IDebugEventsHandler.ServiceEventFired(string eventName, DateTime fireTime)
        {
            // An explicit interface member, reachable only through IDebugEventsHandler.
            UIHelpers.RaiseEventOnUIThread(ServiceEventFired, eventName, fireTime);
        }

        /// <summary>
        /// Handles a trace log that occurred in the debugger.
        /// </summary>
        // This method is called via a method invocation proxy.
        public void TraceLogOccurred(string traceLogLocation, string text)
        {
            UIHelpers.RaiseEventOnUIThread(TraceLog, traceLogLocation, text);
        }

        /// <summary>
        /// Handles the debugger exception event of an event.
        /// </summary>
        public void LogEventException(DebugHost.DebuggerInfo debuggerInfo)
        {
            UIHelpers.RaiseEventOnUIThread(ServiceEventException, debuggerInfo);
        }

        /// <summary>
        /// Handles a service being paused by the model.
        /// </summary>
        public void LogServicePaused(string serviceName)
        {
            UIHelpers.RaiseEventOnUIThread(ServicePaused, serviceName);
        }

        #region Breakpoints and Logpoints
        /// <summary>
        /// Represents the ids of any breakpoints that are currently defined.
        /// </summary>
        private HashSet<string> breakpoints = new HashSet<string>();

        /// <summary>
        /// Represents the ids of any logpoints that are currently defined.
        /// </summary>
        private HashSet<string> logpoints = new HashSet<string>();

        /// <summary>
        /// Returns true if a breakpoint exists for the given object id.
        /// </summary>
        /// <param name="id">The id of the object to check.</param>
        /// <returns></returns>
        public bool HasBreakpoint(string id)
        {
            return breakpoints.Contains(id);
        }

        /// <summary>
        /// Adds a breakpoint for the given object id.
        /// </summary>
        /// <param name="id">The id of the object to add a breakpoint for.</param>
        public void AddBreakpoint(string id)
        {
            // HashSet ignores a duplicate id, but the analytics event and the resend to the host
            // still happen.
            breakpoints.Add(id);

            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Breakpoint", "On");

            // When no host exists the set is only kept locally and is passed on at Start. The
            // whole set is sent, not just the change.
            debugHost?.SetBreakpoints(breakpoints);
        }

        /// <summary>
        /// Removes a breakpoint for the given object id.
        /// </summary>
        /// <param name="id">The id of the object to remove the breakpoint for.</param>
        public void RemoveBreakpoint(string id)
        {
            // Removing an id that is not present is a no-op, but "Off" is still logged and the set
            // resent.
            breakpoints.Remove(id);

            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Breakpoint", "Off");

            debugHost?.SetBreakpoints(breakpoints);
        }

        /// <summary>
        /// Removes all breakpoints for the current process or service being developed.
        /// </summary>
        public void RemoveAllBreakpoints()
        {
            // Unlike the single add and remove, clearing logs no analytics event.
            breakpoints.Clear();

            debugHost?.SetBreakpoints(breakpoints);
        }

        /// <summary>
        /// Returns true if a logpoint exists for the given object id.
        /// </summary>
        /// <param name="id">The id of the object to check.</param>
        /// <returns></returns>
        public bool HasLogpoint(string id)
        {
            return logpoints.Contains(id);
        }

        /// <summary>
        /// Adds a logpoint for the given object id.
        /// </summary>
        /// <param name="id">The id of the object to add a logpoint for.</param>
        public void AddLogpoint(string id)
        {
            logpoints.Add(id);

            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Logging", "On");

            // Logpoints follow the same rules as breakpoints: the full set is sent, or kept until
            // Start when no host exists.
            debugHost?.SetLogpoints(logpoints);
        }

        /// <summary>
        /// Removes a logpoint for the given object id.
        /// </summary>
        /// <param name="id">The id of the object to remove the logpoint for.</param>
        public void RemoveLogpoint(string id)
        {
            logpoints.Remove(id);

            DesignerAnalyticsDebugging.DebugToggleBreakpointOrLogging(DesignerAnalyticsClient.Log, "Logging", "Off");

            debugHost?.SetLogpoints(logpoints);
        }
        #endregion

        public void SetLargeStringDebugValueToClipboardForCopy(string id)
        {
            debugHost?.SetLargeStringDebugValueToClipboardForCopy(id);
        }
        #endregion

        #region Private methods

        #region Compile and Debugger Attach methods
        /// <summary>
        /// This runs on the compile task's thread, not the UI thread. Every failure here is
        /// reported through DebuggerAttachFailed instead of being thrown.
        /// </summary>
        private void AttachDebugger(string assemblyPath, bool compileService)
        {
            try
            {
                UIHelpers.RaiseEventOnUIThread(DebuggerAttachStarted);

                // Create the debug events proxy.
                var debugEventsProxy = new DebugEventsProxy(this);

                // Create a debug app domain.
                debugAppDomainManager = new AppDomainHelper("Debugger");

                // Pass the resolve paths to the debug app domain and register them there.
                var resolvePaths = new List<string>();
                // The build folder comes first so the compiled assembly's neighbouring files are
                // searched before the shared resolve paths.
                resolvePaths.Add(Path.GetDirectoryName(assemblyPath));
                resolvePaths.AddRange(AssemblyHelpers.ResolvePaths);
                debugAppDomainManager.SetData(resolvePathKey, resolvePaths.ToArray());
                // The resolve paths must be registered inside the debug domain before
                // CreateInstance loads the assembly, or its dependencies may not be found.
                debugAppDomainManager.DoCallBack(DebugAppDomainCallBack);

                // Create the debug helper.
                debugHost = debugAppDomainManager.CreateInstance<DebugHost>(assemblyPath, debugEventsProxy);

                // If we're in debug mode...
                if (DebugMode)
                {
                    // Tell subscribers the debugger has attached.
                    if (compileService)
                    {
                        // A service attach has no process to report, so null is passed.
                        UIHelpers.RaiseEventOnUIThread(DebuggerAttached, GetDebuggerInfo(), null);
                    }
                    else
                    {
                        UIHelpers.RaiseEventOnUIThread(DebuggerAttached, GetDebuggerInfo(), process);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised through reflection arrive wrapped in TargetInvocationException, so
                // the inner message is shown instead of the wrapper's generic one.
                string exMessage = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                UIHelpers.RaiseEventOnUIThread(DebuggerAttachFailed, exMessage);
            }
        }

        /// <summary>
        /// This is static so the callback carries no controller instance across the domain
        /// boundary. Its input comes through the domain's data slot.
        /// </summary>
        private static void DebugAppDomainCallBack()
        {
            AssemblyHelpers.RegisterResolvePaths((string[])AppDomain.CurrentDomain.GetData(resolvePathKey));
        }

        private void InitializeForProcess(ProcessBase processToDebug)
        {
            process = processToDebug;
            service = null;
        }

        private void InitializeForService(Service serviceToDebug)
        {
            service = serviceToDebug;
            process = null;
        }

        /// <summary>
        /// The order matters. DebugMode and the token are set before any event is raised, and the
        /// build directory exists before the compile task reads buildDir.
        /// </summary>
        private void EnterDebugMode(CompileOptions compileOptions)
        {
            // Enter debug mode
            DebugMode = true;

            // Initialize a new cancellation token source
            compilerCancellationToken = new CancellationTokenSource();

            // Raise DebugModeEntered event.
            RaiseDebugModeEnteredEvent(compileOptions);

            InstantiateBuildDirectory();

            // The token is passed both as state, so the body can check it after compiling, and as
            // the task's token, so the task never runs if exit cancels first.
            Task.Factory.StartNew((cancellationToken) =>
            {
                string assemblyPath = CompileProject(compileOptions);
                // CompileProject returns null after a failed compile, which has already been
                // reported through CompileFinished, so no attach is tried.
                if(!string.IsNullOrEmpty(assemblyPath))
                {
                    // Exit may cancel while the compile runs. This check keeps a finished compile
                    // from attaching to a session that has already ended.
                    if (!((CancellationToken)cancellationToken).IsCancellationRequested)
                    {
                        AttachDebugger(assemblyPath, compileOptions.IsService);
                    }
                }

            }, compilerCancellationToken.Token, compilerCancellationToken.Token);
        }

        private void RaiseDebugModeEnteredEvent(CompileOptions compileOptions)
        {
            // The null is wrapped in an array so the handler gets one null argument. A bare null
            // passed to a params list would be taken as the argument array itself.
            if (compileOptions.IsService) UIHelpers.RaiseEventOnUIThread(DebugModeEntered, new object[] { null });
            else UIHelpers.RaiseEventOnUIThread(DebugModeEntered, compileOptions.ProcessToCompile);
        }

        /// <summary>
        /// Compile exceptions never leave this method. They become a CompileFinished(false, null,
        /// full text) event and a null return.
        /// </summary>
        private string CompileProject(CompileOptions compileOptions)
        {
            DesignerAnalyticsCompiling.CompileStarted(DesignerAnalyticsClient.Log);

            string assemblyPath = null;
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                RaiseCompileStartedEvent(compileOptions);

                assemblyPath = Compile(compileOptions);

                // The stopwatch is stopped before the finished event is raised, so the reported
                // duration does not include event dispatch.
                stopwatch.Stop();
                RaiseCompileFinishedEventForSuccessfulCompile(compileOptions);

                DesignerAnalyticsCompiling.CompileSuccess(DesignerAnalyticsClient.Log, stopwatch.Elapsed);
            }
            catch (Exception exception)
            {
                stopwatch.Stop();
                UIHelpers.RaiseEventOnUIThread(CompileFinished, false, null, ExceptionHelpers.ExtractAllExceptionText(exception));

                DesignerAnalyticsCompiling.CompileError(DesignerAnalyticsClient.Log, exception);
            }

            return assemblyPath;
        }

        private void RaiseCompileStartedEvent(CompileOptions compileOptions)
        {
            if (compileOptions.IsService) UIHelpers.RaiseEventOnUIThread(CompileStarted, true);
            else UIHelpers.RaiseEventOnUIThread(CompileStarted, false);
        }

        private void RaiseCompileFinishedEventForSuccessfulCompile(CompileOptions compileOptions)
        {
            if (compileOptions.IsService) UIHelpers.RaiseEventOnUIThread(CompileFinished, true, null, string.Empty);
            else UIHelpers.RaiseEventOnUIThread(CompileFinished, true, process, string.Empty);
        }

        /// <summary>
        /// A missing compile delegate throws here, and CompileProject reports it as an ordinary
        /// compile failure.
        /// </summary>
        private string Compile(CompileOptions compileOptions)
        {
            if (compileOptions.IsService)
            {
                if (CompileService == null)
                {
                    throw new Exception($"{nameof(CompileService)} has not been initialized.");
                }
                return CompileService(compileOptions.ServiceToCompile, buildDir);
            }
            else
            {
                if (CompileProcess == null)
                {
                    throw new Exception($"{nameof(CompileProcess)} has not been initialized.");
                }
                return CompileProcess(compileOptions.ProcessToCompile, buildDir);
            }
        }

        #endregion

        #region Timer update methods
        /// <summary>
        /// This runs on a thread-pool thread every 1000 ms. Any error reading the info is swallowed
        /// and that tick simply sends no update.
        /// </summary>
        private void infoUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Catch any error coming back from the event update - most like the debugger as stopped between ticks
            DebugHost.DebuggerInfo info = null;
            try
            {
                info = GetDebuggerInfo();
            }
            catch (Exception)
            {}

            if (info != null)
            {
                UIHelpers.RaiseEventOnUIThread(DebuggerInfoUpdate, info);
            }
        }
        #endregion

        #region Build directory methods
        private void InstantiateBuildDirectory()
        {
            // Put compiled project file in a system-defined temp folder.
            string outputDirectory = Path.Combine(Path.GetTempPath(), "Beltaro_Compiler_" + Guid.NewGuid().ToString("N"));
            // The GUID in "N" format is 32 hex digits with no hyphens, so each session gets its
            // own folder, such as Beltaro_Compiler_ followed by those 32 characters.
            Directory.CreateDirectory(outputDirectory);

            // Initialize the build directory.
            buildDir = outputDirectory;
        }

        /// <summary>
        /// Deletion is recursive and any failure is ignored, so a locked folder stays on disk, but
        /// buildDir is still cleared. Directory.Exists returns false for null, so calling this when
        /// no folder was made does nothing.
        /// </summary>
        private void ResetBuildDirectory()
        {
            //cleanup temp directory
            try
            {
                if (Directory.Exists(buildDir))
                {
                    Directory.Delete(buildDir, true);
                }
            }
            catch
            {
                // Catch any issues deleting the temp directory.
            }

            // Reset the build directory.
            buildDir = null;
        }
        #endregion
        #endregion
    }
}
