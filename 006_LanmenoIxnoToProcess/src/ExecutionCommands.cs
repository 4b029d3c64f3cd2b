/*
 * Binds the designer's debug routed commands to a debug controller and decides which of them are
 * enabled, based on the latest debugger state. The constructor subscribes to the controller's
 * debug lifecycle events. Each handler stores or clears the DebuggerInfo it receives in a shared
 * field and asks WPF to re-query CanExecute, so the CanExecute methods read that cached state
 * instead of polling. Each Execute method logs an analytics event tagged with the session's debug
 * type, then calls the matching controller operation. F5 moves at run time to whichever of Debug,
 * DebugStart or DebugResume is currently enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lanmeno.IxnoTo.API;
using Lanmeno.IxnoTo.API.Analytics;
using Lanmeno.IxnoTo.API.Debug.DebugHost;
using Lanmeno.IxnoTo.API.Debug.Debugger;
using Lanmeno.IxnoTo.API.Editors.CustomTypeEditors;
using Lanmeno.IxnoTo.API.Editors.DebugValueControl;
using Lanmeno.IxnoTo.API.Editors.DebugValueControl.Forms;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Properties;
using Lanmeno.IxnoTo.Resources;

namespace Lanmeno.IxnoTo.Process
{
    public class ExecutionCommands
    {
        /// <summary>
        /// Without these subscriptions debuggerInfo would stay null, and every command except Debug
        /// and Close would stay disabled.
        /// </summary>
        public ExecutionCommands(MainViewController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.controller = controller;
            this.controller.DebugController.DebugModeEntered += new DebugController.OnDebugModeEntered(DebugController_DebugModeEntered);
            this.controller.DebugController.DebuggerAttached += new DebugController.OnDebuggerAttached(DebugController_DebuggerAttached);
            this.controller.DebugController.DebuggerAttachFailed += new DebugController.OnDebuggerAttachFailed(DebugController_DebuggerAttachFailed);
            this.controller.DebugController.DebuggerStarted += new DebugController.OnDebuggerStarted(DebugController_DebuggerStarted);
            this.controller.DebugController.DebuggerStopping += new DebugController.OnDebuggerStopping(DebugController_DebuggerStopping);
            this.controller.DebugController.DebuggerStopped += new DebugController.OnDebuggerStopped(DebugController_DebuggerStopped);
            this.controller.DebugController.DebugModeFinishing += new DebugController.OnDebugModeFinishing(DebugController_DebugModeFinishing);
            this.controller.DebugController.DebugModeFinished += new DebugController.OnDebugModeFinished(DebugController_DebugModeFinished);
            this.controller.DebugController.DebuggerInfoUpdate += new DebugController.OnDebuggerInfoUpdate(DebugController_DebuggerInfoUpdate);
            this.controller.DebugController.ServiceStarting += new DebugController.OnServiceStarting(DebugController_ServiceStarting);
        }

        public static RoutedCommand Debug = new RoutedCommand();
        public static RoutedCommand DebugStart = new RoutedCommand();
        public static RoutedCommand DebugPause = new RoutedCommand();
        public static RoutedCommand DebugStop = new RoutedCommand();
        public static RoutedCommand DebugResume = new RoutedCommand();
        public static RoutedCommand DebugStepOver = new RoutedCommand();
        public static RoutedCommand DebugStepInto = new RoutedCommand();
        public static RoutedCommand DebugClose = new RoutedCommand();

        private MainViewController controller;
        /// <summary>
        /// Latest state from the debug controller. It is null before a debugger starts or attaches,
        /// after an attach failure, and once debug mode is entered or finished; any command that
        /// checks it is disabled while it is null.
        /// </summary>
        private DebuggerInfo debuggerInfo;
        /// <summary>
        /// Set by ExecuteDebug when a service, not a process or event, is being debugged. It
        /// decides whether Start sends debug values and how CanStartDebug judges whether a start is
        /// allowed.
        /// </summary>
        private bool debuggingService;
        /// <summary>
        /// Analytics tag holding one of the three constants below. Every later analytics call in
        /// the session reuses it, including the duration logged on close.
        /// </summary>
        private string debugType;
        private const string serviceDebug = "Service";
        private const string processDebug = "Process";
        private const string eventDebug = "Event";
        /// <summary>
        /// Set when the controller reports a service starting and cleared when a service debugger
        /// stops, so a service can be started only once per run.
        /// </summary>
        private bool serviceStarted;
        /// <summary>
        /// True between the DebugModeFinishing and DebugModeFinished events; while set, Stop,
        /// Close, Resume, Step Over and Step Into are all disabled.
        /// </summary>
        private bool debugModeFinishing;
        /// <summary>
        /// Recorded on entering debug mode so ExecuteDebugClose can log how long the session
        /// lasted.
        /// </summary>
        private DateTime debugStartTime;

        /// <summary>
        /// Enabled only outside debug mode with a debuggable selection. While enabled it owns F5;
        /// when disabled it gives F5 up so DebugStart or DebugResume can claim it.
        /// </summary>
        public void CanExecuteDebug(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.DebugMode && CanDebugServiceOrProcess();

            if (e.CanExecute)
                AddKeyBinding(e.Command, Key.F5);
            else
                RemoveKeyBinding(e.Command);
        }

        public void ExecuteDebug(object sender, ExecutedRoutedEventArgs e)
        {
            // Per-session flags are reset here so values left over from an earlier service session
            // do not affect this one.
            debugStartTime = DateTime.Now;
            debuggingService = false;
            serviceStarted = false;

            if (ServiceIsSelected())
            {
                debuggingService = true;
                debugType = serviceDebug;
                DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, debugType);

                controller.DebugController.EnterDebugModeForService(controller.UIController.CurrentService);
            }
            else
            {
                // A Process selection is tagged as process debugging and an Event selection as
                // event debugging, and the tag is logged before the controller enters debug mode.
                if (controller.UIController.CurrentProcess is Lanmeno.IxnoTo.API.Model.Process)
                    debugType = processDebug;

                if (controller.UIController.CurrentProcess is Lanmeno.IxnoTo.API.Model.Event)
                    debugType = eventDebug;

                DesignerAnalyticsDebugging.DebugModeEnter(DesignerAnalyticsClient.Log, debugType);

                //If the user has selected a function or event, then enter debug mode for that process and pass the
                //selected process to debug (either an event@service or a process) to the debug controller.
                controller.DebugController.EnterDebugModeForProcess(controller.UIController.CurrentProcess);
            }
        }

        /// <summary>
        /// Start needs debug mode and a known debugger state. It takes F5 over from Debug, which is
        /// disabled while DebugMode is true.
        /// </summary>
        public void CanExecuteDebugStart(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = controller.DebugMode && debuggerInfo != null && CanStartDebug();

            if (e.CanExecute)
                AddKeyBinding(e.Command, Key.F5);
            else
                RemoveKeyBinding(e.Command);
        }

        public void ExecuteDebugStart(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStart(DesignerAnalyticsClient.Log, debugType);

            // A service is started with no input values, while a process or event receives the
            // values currently held by the debug value control.
            if (debuggingService)
                controller.DebugController.Start(null);
            else
                controller.DebugController.Start(controller.DebugValueEditorForm.DebugValueControl.GetDebugValues());
        }

        public void CanExecuteDebugPause(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = controller.DebugMode && debuggerInfo != null && CanPause();
        }

        public void ExecuteDebugPause(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugPause(DesignerAnalyticsClient.Log, debugType);
            controller.DebugController.Pause();
        }

        public void CanExecuteDebugStop(object sender, CanExecuteRoutedEventArgs e)
        {
            // Stop is also blocked while a stop is already in progress, so a second stop request
            // cannot be issued before the first completes.
            e.CanExecute = !debugModeFinishing && controller.DebugMode && debuggerInfo != null &&
                !debuggerInfo.IsDebugStopping && CanStopDebug();
        }

        public void ExecuteDebugStop(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStop(DesignerAnalyticsClient.Log, debugType);
            controller.DebugController.Stop();
        }

        public void CanExecuteDebugResume(object sender, CanExecuteRoutedEventArgs e)
        {
            // Resume shares its paused-state test with Step Over and holds F5 while that test
            // passes.
            e.CanExecute = CanStepOrResume();

            if (e.CanExecute)
                AddKeyBinding(e.Command, Key.F5);
            else
                RemoveKeyBinding(e.Command);
        }

        public void ExecuteDebugResume(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugResume(DesignerAnalyticsClient.Log, debugType);
            controller.DebugController.Resume();
        }

        public void CanExecuteDebugStepOver(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStepOrResume();
        }

        public void ExecuteDebugStepOver(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStepOver(DesignerAnalyticsClient.Log, debugType);
            controller.DebugController.StepOver();
        }

        public void CanExecuteDebugStepInto(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = controller.DebugMode && AllowStepInto();
        }

        public void ExecuteDebugStepInto(object sender, ExecutedRoutedEventArgs e)
        {
            DesignerAnalyticsDebugging.DebugStepInto(DesignerAnalyticsClient.Log, debugType);
            controller.DebugController.StepInto();
        }

        public void CanExecuteDebugClose(object sender, CanExecuteRoutedEventArgs e)
        {
            // Close needs no debugger state, so it stays available even after an attach failure
            // has cleared debuggerInfo.
            e.CanExecute = !debugModeFinishing && controller.DebugMode;
        }

        public void ExecuteDebugClose(object sender, ExecutedRoutedEventArgs e)
        {
            // Logs the time elapsed since ExecuteDebug; for example, entering and closing 150
            // seconds apart logs a 150-second duration.
            DesignerAnalyticsDebugging.DebugModeExit(DesignerAnalyticsClient.Log, DateTime.Now.Subtract(debugStartTime), debugType);
            controller.DebugController.ExitDebugMode();
        }

        /// <summary>
        /// Step Into is offered only when paused on a function whose component is a RunProcess and
        /// the stop was not caused by a new process; every other case returns false.
        /// </summary>
        private bool AllowStepInto()
        {
            if (!CanStepOrResume())
                return false;

            // An empty or whitespace location skips the lookup and leaves currentFunction null,
            // which yields false.
            var currentFunction = string.IsNullOrWhiteSpace(debuggerInfo.CurrentLocation) ? null :
                controller.UIController.Get<Function>(debuggerInfo.CurrentLocation);

            if (currentFunction != null)
            {
                // Only simple type names are compared, so any component type whose Name matches
                // RunProcess passes this test.
                if (currentFunction.ComponentType.Name == typeof(Components.Standard.RunProcess).Name)
                    return debuggerInfo.StopReason != StopReason.NewProcess;
            }

            return false;
        }

        /// <summary>
        /// Each debugger-state handler stores the newest DebuggerInfo and forces WPF to re-evaluate
        /// every command's CanExecute, since command availability is computed from that state.
        /// </summary>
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
            // Only a service debugger that has actually stopped clears serviceStarted, which lets
            // Start be used again for that service.
            if (debuggerInfo.DebuggingService && debuggerInfo.HasDebuggingStopped)
                serviceStarted = false;

            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerInfoUpdate(DebuggerInfo debuggerInfo)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerAttachFailed(string attachErrors)
        {
            // Clearing the state disables every command that needs a debugger until a later start
            // or attach event supplies new info.
            debuggerInfo = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebuggerAttached(DebuggerInfo debuggerInfo, ProcessBase process)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebugModeEntered(ProcessBase processToDebug)
        {
            // A fresh debug mode begins with no debugger state, so Start stays disabled until the
            // controller reports a debugger.
            debuggerInfo = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebugModeFinishing()
        {
            // No re-query is requested here; the flag takes effect the next time WPF evaluates
            // CanExecute.
            debugModeFinishing = true;
        }

        private void DebugController_DebugModeFinished()
        {
            // Both flags are reset together and commands are re-evaluated against the cleared
            // state.
            debuggerInfo = null;
            debugModeFinishing = false;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ServiceStarting(string serviceName)
        {
            // This flag is what makes CanStartDebug return false during a service session.
            serviceStarted = true;
        }

        /// <summary>
        /// Checks the first binding with the same key and modifiers: if it already targets the
        /// command it is kept, otherwise it is removed and a new KeyBinding is added. For example,
        /// with F5 on Debug, AddKeyBinding(DebugStart, F5) removes the Debug binding and binds F5
        /// to DebugStart.
        /// </summary>
        private void AddKeyBinding(ICommand command, Key key, ModifierKeys modifierKeys = ModifierKeys.None)
        {
            var existingBinding = controller.MainView.InputBindings.OfType<KeyBinding>().FirstOrDefault(b => 
                b.Key == key && b.Modifiers == modifierKeys);

            if (existingBinding != null)
            {
                if (existingBinding.Command == command)
                    return;
                else
                    controller.MainView.InputBindings.Remove(existingBinding);
            }

            controller.MainView.InputBindings.Add(new KeyBinding(command, new KeyGesture(key, modifierKeys)));
        }

        private void RemoveKeyBinding(ICommand command)
        {
            // Removes only the first binding found for the command, whatever key it uses.
            var existingBinding = controller.MainView.InputBindings.OfType<KeyBinding>().FirstOrDefault(b => b.Command == command);
            if (existingBinding != null)
                controller.MainView.InputBindings.Remove(existingBinding);
        }

        /// <summary>
        /// A service needs at least one event to be debuggable, and a selected process needs at
        /// least one function.
        /// </summary>
        private bool CanDebugServiceOrProcess()
        {
            if (ServiceIsSelected())
                return controller.UIController.CurrentService.Events.Count() > 0;
            else
                return ProcessIsSelected() && controller.UIController.CurrentProcess.Functions.Count() > 0;
        }

        private bool ServiceIsSelected()
        {
            // When both a service and a process are current, this returns false, so the process
            // selection takes precedence.
            return controller.UIController.CurrentService != null && controller.UIController.CurrentProcess == null;
        }

        private bool ProcessIsSelected()
        {
            return controller.UIController.CurrentProcess != null;
        }

        /// <summary>
        /// A service can be started once per run; a process can be started before its first run or
        /// again after it has stopped.
        /// </summary>
        private bool CanStartDebug()
        {
            if (debuggingService)
                return !serviceStarted;
            else
                return !debuggerInfo.HasDebuggingStarted || debuggerInfo.HasDebuggingStopped;
        }

        private bool CanStopDebug()
        {
            return debuggerInfo.HasDebuggingStarted && !debuggerInfo.HasDebuggingStopped;
        }

        private bool CanPause()
        {
            // Pause requires a started debugger that is running and neither stopping nor stopped.
            return debuggerInfo.HasDebuggingStarted && debuggerInfo.IsDebugRunning &&
                !debuggerInfo.IsDebugStopping && !debuggerInfo.HasDebuggingStopped;
        }

        private bool CanStepOrResume()
        {
            // Resume and stepping need a started, paused debugger that is not stopping or stopped
            // and did not halt because execution finished, outside the finishing phase of debug
            // mode.
            return !debugModeFinishing && controller.DebugMode && debuggerInfo != null && debuggerInfo.HasDebuggingStarted &&
                !debuggerInfo.IsDebugRunning && !debuggerInfo.IsDebugStopping && !debuggerInfo.HasDebuggingStopped &&
                debuggerInfo.StopReason != StopReason.Finished;
        }
    }
}
