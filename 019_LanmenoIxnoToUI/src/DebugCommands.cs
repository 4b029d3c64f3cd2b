/*
 * Connects the debug routed commands of the main view to the controller's DebugController. The
 * constructor subscribes to the debugger's lifecycle events, whose handlers cache the latest
 * DebuggerInfo and a few flags, then call CommandManager.InvalidateRequerySuggested so WPF
 * re-evaluates every CanExecute handler. The CanExecute handlers read only that cached state, so
 * they enable each command only in the debugger state it fits. Debug, DebugStart and DebugResume
 * also move the F5 key binding to themselves while enabled. Each Execute handler logs an analytics
 * event tagged with the current debug type and then forwards the request to DebugController.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Debug.DebugHost;
using Lanmeno.IxnoTo.Api.Debug.Debugger;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// Provides debug commands behaviours for the main view.
    /// </summary>
    public class DebugCommands
    {
        /// <summary>
        /// Debug enters debug mode for the selected service or process, and the other commands act
        /// only once debug mode is on.
        /// </summary>
        public static RoutedCommand Debug = new RoutedCommand();
        public static RoutedCommand DebugStart = new RoutedCommand();
        public static RoutedCommand DebugPause = new RoutedCommand();
        public static RoutedCommand DebugStop = new RoutedCommand();
        public static RoutedCommand DebugResume = new RoutedCommand();
        public static RoutedCommand DebugStepOver = new RoutedCommand();
        public static RoutedCommand DebugStepInto = new RoutedCommand();
        public static RoutedCommand DebugClose = new RoutedCommand();

        private readonly MainViewController controller;
        /// <summary>
        /// Latest debugger snapshot. It is null after debug mode is entered, after an attach
        /// failure and after debug mode finishes, so each CanExecute check tests it for null before
        /// reading its properties.
        /// </summary>
        private DebuggerInfo debuggerInfo;
        /// <summary>
        /// Set by ExecuteDebug. It decides whether Start sends input values and which rule
        /// CanStartDebug applies.
        /// </summary>
        private bool debuggingService;
        /// <summary>
        /// Holds one of the three constants below and tags every analytics call for the session.
        /// </summary>
        private string debugType;
        private const string ServiceDebug = "Service";
        private const string ProcessDebug = "Process";
        private const string EventDebug = "Event";
        /// <summary>
        /// Only consulted when debugging a service. It is set by the ServiceStarting event and
        /// stops a second Start while the service is running.
        /// </summary>
        private bool serviceStarted;
        /// <summary>
        /// True between the DebugModeFinishing and DebugModeFinished events. Stop, Close, Step and
        /// Resume are disabled during that window.
        /// </summary>
        private bool debugModeFinishing;
        /// <summary>
        /// Captured in ExecuteDebug so that ExecuteDebugClose can report how long the debug session
        /// lasted.
        /// </summary>
        private DateTime debugStartTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugCommands" /> class for the specified controller.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <exception cref="System.ArgumentNullException">controller</exception>
        public DebugCommands(MainViewController controller)
        {
            // Checked before anything else, because the subscriptions below dereference
            // controller.DebugController.
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.controller = controller;
            // Every handler replaces the cached state. Most handlers then ask WPF to re-query the
            // commands so that buttons and key bindings follow the debugger state.
            this.controller.DebugController.DebugModeEntered += DebugController_DebugModeEntered;
            this.controller.DebugController.DebuggerAttached += DebugController_DebuggerAttached;
            this.controller.DebugController.DebuggerAttachFailed += DebugController_DebuggerAttachFailed;
            this.controller.DebugController.DebuggerStarted += DebugController_DebuggerStarted;
            this.controller.DebugController.DebuggerStopping += DebugController_DebuggerStopping;
            this.controller.DebugController.DebuggerStopped += DebugController_DebuggerStopped;
            this.controller.DebugController.DebugModeFinishing += DebugController_DebugModeFinishing;
            this.controller.DebugController.DebugModeFinished += DebugController_DebugModeFinished;
            this.controller.DebugController.DebuggerInfoUpdate += DebugController_DebuggerInfoUpdate;
            this.controller.DebugController.ServiceStarting += DebugController_ServiceStarting;
        }

        /// <summary>
        /// Determines whether the Debug process/service command can execute.
        /// </summary>
        public void CanExecuteDebug(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Debug command is only offered outside debug mode, and only when a service with
            // events or a process with functions is selected.
            e.CanExecute = !controller.DebugMode && CanDebugServiceOrProcess();

            // While Debug is enabled it owns F5. Once it is disabled, F5 can move to DebugStart or
            // DebugResume.
            if (e.CanExecute)
                AddKeyBinding(e.Command, Key.F5);
            else
                RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Debugs the currently selected process/service by entering debug mode.
        /// </summary>
        public void ExecuteDebug(object sender, ExecutedRoutedEventArgs e)
        {
            // The per-session flags are reset first, so a flag left over from an earlier service
            // session cannot block Start in this one.
            debugStartTime = DateTime.Now;
            debuggingService = false;
            serviceStarted = false;

            // ServiceIsSelected requires that no process is current. Selecting a process inside a
            // service therefore debugs that process.
            if (ServiceIsSelected())
            {
                debuggingService = true;
                debugType = ServiceDebug;

                DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, debugType);

                controller.DebugController.EnterDebugModeForService(controller.UIController.CurrentService);
            }
            else
            {
                if (controller.UIController.CurrentProcess is Process)
                {
                    debugType = ProcessDebug;
                }
                // The Event test runs after the Process test, so an object matching both types is
                // tagged as EventDebug.
                if (controller.UIController.CurrentProcess is Event)
                {
                    debugType = EventDebug;
                }

                DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, debugType);

                controller.DebugController.EnterDebugModeForProcess(controller.UIController.CurrentProcess);
            }
        }

        /// <summary>
        /// Determines whether the Debug Start command can execute.
        /// </summary>
        public void CanExecuteDebugStart(object sender, CanExecuteRoutedEventArgs e)
        {
            // Start waits for the first DebuggerInfo to arrive. Until then debuggerInfo is null
            // and the command stays disabled.
            e.CanExecute = controller.DebugMode
                && debuggerInfo != null
                && CanStartDebug();

            if (e.CanExecute)
                AddKeyBinding(e.Command, Key.F5);
            else
                RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Starts debugging of the current process/service.
        /// </summary>
        public void ExecuteDebugStart(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStart(DesignerAnalyticsClient.Log, debugType);

            // A service is started without input values. A process takes its values from the debug
            // value editor at the moment Start runs.
            if (debuggingService)
            {
                controller.DebugController.Start(null);
            }
            else
            {
                controller.DebugController.Start(controller.DebugValueEditorForm.DebugValueControl.GetDebugValues());
            }
        }

        /// <summary>
        /// Determines whether the Debug Pause command can execute.
        /// </summary>
        public void CanExecuteDebugPause(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = controller.DebugMode
                && debuggerInfo != null
                && CanPause();
        }

        /// <summary>
        /// Pauses debugging of the current process/service.
        /// </summary>
        public void ExecuteDebugPause(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugPause(DesignerAnalyticsClient.Log, debugType);

            controller.DebugController.Pause();
        }

        /// <summary>
        /// Determines whether the Debug Stop command can execute.
        /// </summary>
        public void CanExecuteDebugStop(object sender, CanExecuteRoutedEventArgs e)
        {
            // Stop is blocked while debug mode is finishing and while the debugger already reports
            // that it is stopping, so Stop cannot be sent twice.
            e.CanExecute = !debugModeFinishing
                && controller.DebugMode
                && debuggerInfo != null
                && !debuggerInfo.IsDebugStopping
                && CanStopDebug();
        }

        /// <summary>
        /// Stops debugging of the current process/service.
        /// </summary>
        public void ExecuteDebugStop(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStop(DesignerAnalyticsClient.Log, debugType);

            controller.DebugController.Stop();
        }

        /// <summary>
        /// Determines whether the Debug Resume command can execute.
        /// </summary>
        public void CanExecuteDebugResume(object sender, CanExecuteRoutedEventArgs e)
        {
            // When execution is paused, F5 resumes. For a process, Start needs debugging not yet
            // started or already stopped, while Resume needs it started and not stopped, so the
            // two never claim F5 at the same time.
            e.CanExecute = CanStepOrResume();

            if (e.CanExecute)
                AddKeyBinding(e.Command, Key.F5);
            else
                RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Resumes debugging of the current process/service.
        /// </summary>
        public void ExecuteDebugResume(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugResume(DesignerAnalyticsClient.Log, debugType);

            controller.DebugController.Resume();
        }

        /// <summary>
        /// Determines whether the Debug StepOver command can execute.
        /// </summary>
        public void CanExecuteDebugStepOver(object sender, CanExecuteRoutedEventArgs e)
        {
            // Step Over uses the same paused-state rule as Resume, but it does not take F5.
            e.CanExecute = CanStepOrResume();
        }

        /// <summary>
        /// Steps over the current process/service when debugging.
        /// </summary>
        public void ExecuteDebugStepOver(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStepOver(DesignerAnalyticsClient.Log, debugType);

            controller.DebugController.StepOver();
        }

        /// <summary>
        /// Determines whether the Debug StepInto command can execute.
        /// </summary>
        public void CanExecuteDebugStepInto(object sender, CanExecuteRoutedEventArgs e)
        {
            // Step Into is narrower than Step Over: AllowStepInto adds conditions on the current
            // location.
            e.CanExecute = controller.DebugMode && AllowStepInto();
        }

        /// <summary>
        /// Steps into the current function during debugging.
        /// </summary>
        public void ExecuteDebugStepInto(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStepInto(DesignerAnalyticsClient.Log, debugType);

            controller.DebugController.StepInto();
        }

        /// <summary>
        /// Determines whether the Debug Close command can execute.
        /// </summary>
        public void CanExecuteDebugClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !debugModeFinishing
                && controller.DebugMode;
        }

        /// <summary>
        /// Closes debug mode for the current process/service.
        /// </summary>
        public void ExecuteDebugClose(object sender, ExecutedRoutedEventArgs e)
        {
            // The reported duration runs from the moment ExecuteDebug stored debugStartTime.
            DesignerAnalyticsDebugging.DebugModeExit(DesignerAnalyticsClient.Log, DateTime.Now.Subtract(debugStartTime), debugType);

            controller.DebugController.ExitDebugMode();
        }

        /// <summary>
        /// CanStepOrResume runs first because it guarantees that debuggerInfo is not null before it
        /// is read below.
        /// </summary>
        private bool AllowStepInto()
        {
            if (!CanStepOrResume())
                return false;

            // A blank location skips the lookup. currentFunction is then null and Step Into is
            // disabled.
            var currentFunction = string.IsNullOrWhiteSpace(debuggerInfo.CurrentLocation) ? null : controller.UIController.Get<Function>(debuggerInfo.CurrentLocation);
            // Step Into is allowed only when paused on a function whose component type is a run
            // process, and only when the pause was not caused by a step.
            return currentFunction != null
                && RunProcessHelpers.IsRunProcess(currentFunction.ComponentType)
                && debuggerInfo.StopReason != StopReason.Step;
        }

        #region Private Methods

        private void DebugController_DebuggerStarted(DebuggerInfo debuggerInfo)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerStopping(DebuggerInfo debuggerInfo)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerStopped(DebuggerInfo debuggerInfo)
        {
            this.debuggerInfo = debuggerInfo;

            // serviceStarted is cleared only when a service debugger reports a full stop, which
            // makes Start available for the service again.
            if (debuggerInfo.DebuggingService && debuggerInfo.HasDebuggingStopped)
            {
                serviceStarted = false;
            }

            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerInfoUpdate(DebuggerInfo debuggerInfo)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerAttachFailed(string attachErrors)
        {
            // Dropping the snapshot disables every command that requires debuggerInfo until a new
            // attach succeeds.
            debuggerInfo = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerAttached(DebuggerInfo debuggerInfo, ProcessBase process)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebugModeEntered(DebugController.DebugModeEnteredArgs args)
        {
            // A new debug mode starts without a snapshot, so Start stays disabled until the
            // debugger reports its state.
            debuggerInfo = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebugModeFinishing()
        {
            // This handler does not force a re-query. Commands pick up the flag on the next
            // requery WPF makes.
            debugModeFinishing = true;
        }

        private void DebugController_DebugModeFinished()
        {
            // Both the snapshot and the finishing flag are cleared so that the next session starts
            // from a clean state.
            debuggerInfo = null;
            debugModeFinishing = false;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ServiceStarting(string serviceName)
        {
            // The flag is set when the service begins starting, so Start is disabled before the
            // service has fully started.
            serviceStarted = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks for an existing binding with the same key and modifiers. If that binding already
        /// targets the command, nothing changes; otherwise it is replaced. For example, F5 bound to
        /// Debug becomes bound to DebugStart once debug mode is entered and Start is enabled.
        /// </summary>
        private void AddKeyBinding(ICommand command, Key key, ModifierKeys modifierKeys = ModifierKeys.None)
        {
            // If required, update the keybinding for the Debug command so that the keybinding will match the command.
            var keyBinding = controller.MainView.InputBindings.OfType<KeyBinding>().FirstOrDefault(b => b.Key == key && b.Modifiers == modifierKeys);
            if (keyBinding != null)
            {
                if (keyBinding.Command == command)
                    return;
                else
                    controller.MainView.InputBindings.Remove(keyBinding);
            }

            controller.MainView.InputBindings.Add(new KeyBinding(command, new KeyGesture(key, modifierKeys)));
        }

        private void RemoveKeyBinding(ICommand command)
        {
            // Only the first binding found for the command is removed. The bindings this class
            // adds are one per key, so this is the F5 binding when the command holds it.
            var keyBinding = controller.MainView.InputBindings.OfType<KeyBinding>().FirstOrDefault(b => b.Command == command);
            if (keyBinding != null)
            {
                controller.MainView.InputBindings.Remove(keyBinding);
            }
        }

        /// <summary>
        /// A selected ServiceFunction disables debugging. A service needs at least one event, and a
        /// process needs at least one function.
        /// </summary>
        private bool CanDebugServiceOrProcess()
        {
            if (ServiceIsSelected())
            {
                if (controller.UIController.CurrentObject is ServiceFunction)
                {
                    return false;
                }

                return controller.UIController.CurrentService.Events.Count > 0;
            }

            // A process is debuggable only when it contains at least one function.
            return ProcessIsSelected() && controller.UIController.CurrentProcess.Functions.Count > 0;
        }

        private bool ServiceIsSelected()
        {
            return controller.UIController.CurrentService != null && controller.UIController.CurrentProcess == null;
        }

        private bool ProcessIsSelected()
        {
            return controller.UIController.CurrentProcess != null;
        }

        /// <summary>
        /// For a service, Start is allowed until the service starts. For a process, Start is
        /// allowed before the first run or after debugging has stopped, which allows a restart.
        /// </summary>
        private bool CanStartDebug()
        {
            if (debuggingService)
            {
                return !serviceStarted;
            }
            else
            {
                return !debuggerInfo.HasDebuggingStarted || debuggerInfo.HasDebuggingStopped;
            }
        }

        private bool CanStopDebug()
        {
            // Stop applies only between the start of debugging and the moment it has stopped.
            return debuggerInfo.HasDebuggingStarted && !debuggerInfo.HasDebuggingStopped;
        }

        private bool CanPause()
        {
            // Pause applies only while the debugger is actually running and is not stopping.
            return debuggerInfo.HasDebuggingStarted
                && debuggerInfo.IsDebugRunning
                && !debuggerInfo.IsDebugStopping
                && !debuggerInfo.HasDebuggingStopped;
        }

        private bool CanStepOrResume()
        {
            // Stepping and resuming need a paused session: started, not running, not stopping and
            // not stopped. A pause caused by a runtime error also blocks them.
            return !debugModeFinishing
                && controller.DebugMode
                && debuggerInfo != null
                && debuggerInfo.HasDebuggingStarted
                && !debuggerInfo.IsDebugRunning
                && !debuggerInfo.IsDebugStopping
                && !debuggerInfo.HasDebuggingStopped
                && debuggerInfo.StopReason != StopReason.RuntimeError;
        }

        #endregion
    }
}
