using System;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Debug;

namespace Lanmeno.IxnoTo.UI.Commands
{
    /// <summary>
    /// Commands for debugging a component
    /// </summary>
    internal sealed class ComponentDebugCommands
    {
        private readonly MainViewController controller;
        private IThreadInfo mainThreadInfo;
        private IProcessThreadInfo currentProcessThreadInfo;
        private bool isDebuggingService;
        private bool isServiceStarted;
		private bool isFinishingDebug;

		/// <summary>
		/// Command for starting a component
		/// </summary>
		public static RoutedCommand Start { get; } = new RoutedCommand();

		/// <summary>
		/// Command for pausing a component
		/// </summary>
		public static RoutedCommand Pause { get; } = new RoutedCommand();

		/// <summary>
		/// Command for stopping a component
		/// </summary>
		public static RoutedCommand Stop { get; } = new RoutedCommand();

		/// <summary>
		/// Command for resuming a component
		/// </summary>
		public static RoutedCommand Resume { get; } = new RoutedCommand();
		
		/// <summary>
		/// Command for stepping over a debug point in a debugged component
		/// </summary>
		public static RoutedCommand StepOver { get; } = new RoutedCommand();
		
		/// <summary>
		/// Command for stepping into a debug point in a debugged component
		/// </summary>
		public static RoutedCommand StepInto { get; } = new RoutedCommand();

		/// <summary>
		/// Creates a new ComponentDebugCommands for the specified MainViewController
		/// </summary>
		public ComponentDebugCommands(MainViewController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
            // Handlers are attached for the lifetime of this object and never detached here, so
            // the controller keeps this instance alive.
            DebugController.DebugModeEntered += DebugController_DebugModeEntered;
			DebugController.DebugModeExiting += DebugController_DebugModeExiting;
            DebugController.DebugModeExited += DebugController_DebugModeExited;
            DebugController.Attached += DebugController_Attached;
            DebugController.AttachFailed += DebugController_AttachFailed;
            DebugController.ProcessStarted += DebugController_ProcessStarted;
            DebugController.ServiceStarted += DebugController_ServiceStarted;
            DebugController.ProcessStopped += DebugController_ProcessStopped;
            DebugController.ProcessPaused += DebugController_ProcessPaused;
            DebugController.ProcessFinished += DebugController_ProcessFinished;
            DebugController.Stopping += DebugController_Stopping;
            DebugController.InfoUpdate += DebugController_InfoUpdate;
            DebugController.ServiceStarting += DebugController_ServiceStarting;
            DebugController.ServiceStopped += DebugController_ServiceStopped;
            DebugController.ServicePauseRequested += DebugController_ServicePauseRequested;
        }

        /// <summary>
        /// Gets the debug controller for components
        /// </summary>
        private ComponentDebugController DebugController => controller.ComponentDebugController;

        /// <summary>
        /// Determines if the start command can be executed (if a component is in debug mode)
        /// </summary>
        public void CanExecuteStart(object sender, CanExecuteRoutedEventArgs e)
        {
            // F5 is bound here only while start is possible, and resume binds F5 only while the
            // thread is paused, so the two commands share the key without both being bound at
            // once.
            e.CanExecute = CanStart();
            if (e.CanExecute)
                controller.MainView.AddKeyBinding(e.Command, Key.F5);
            else
                controller.MainView.RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Executes the start command, which starts the component
        /// </summary>
        public void ExecuteStart(object sender, ExecutedRoutedEventArgs e)
        {
            // A service is started without debug values; a process receives the values entered in
            // the debug values panel.
            if (isDebuggingService)
            {
                DebugController.Start(null);
            }
            else
            {
                var values = controller.DebugValuesDockContent.DebugValueControl.GetDebugValues();
                DebugController.Start(values);
            }
        }

        /// <summary>
        /// Determines if the pause command can be executed (if a component is in debug mode)
        /// </summary>
        public void CanExecutePause(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPause();
        }

        /// <summary>
        /// Executes the pause command, which pauses the component
        /// </summary>
        public void ExecutePause(object sender, ExecutedRoutedEventArgs e)
        {
            DebugController.Pause();
        }

        /// <summary>
        /// Determines if the stop command can be executed (if a component is in debug mode)
        /// </summary>
        public void CanExecuteStop(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStop();
        }

        /// <summary>
        /// Executes the stop command, which stops the component
        /// </summary>
        public void ExecuteStop(object sender, ExecutedRoutedEventArgs e)
        {
            DebugController.Stop();
        }

        /// <summary>
        /// Determines if the resume command can be executed (if the component is paused)
        /// </summary>
        public void CanExecuteResume(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStepOrResume();
            if (e.CanExecute)
                controller.MainView.AddKeyBinding(e.Command, Key.F5);
            else
                controller.MainView.RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Executes the resume command, which resumes the component
        /// </summary>
        public void ExecuteResume(object sender, ExecutedRoutedEventArgs e)
        {
            DebugController.Resume();
        }

        /// <summary>
        /// Determines if the step over command can be executed (if the component is paused)
        /// </summary>
        public void CanExecuteStepOver(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStepOrResume();
            if (e.CanExecute)
            {
                controller.MainView.AddKeyBinding(e.Command, Key.F10);
                // F10 is taken from the solution-level step over while this command applies, so
                // the key reaches the component command.
                controller.MainView.RemoveKeyBinding(SolutionDebugCommands.StepOver);
			}
			else
                controller.MainView.RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Executes the step over command, which steps over the next debug point in a debugged component
        /// </summary>
        public void ExecuteStepOver(object sender, ExecutedRoutedEventArgs e)
        {
            DebugController.StepOver();
        }

        /// <summary>
        /// Determines if the step into command can be executed (if the component is paused)
        /// </summary>
        public void CanExecuteStepInto(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanStepInto();
            if (e.CanExecute)
            {
                controller.MainView.AddKeyBinding(e.Command, Key.F11);
                // F11 is taken from the solution-level step into in the same way.
                controller.MainView.RemoveKeyBinding(SolutionDebugCommands.StepInto);
			}
            else
                controller.MainView.RemoveKeyBinding(e.Command);
        }

        /// <summary>
        /// Executes the step into command, which steps into the next debug point in a debugged component
        /// </summary>
        public void ExecuteStepInto(object sender, ExecutedRoutedEventArgs e)
        {
            DebugController.StepInto();
        }

        private void DebugController_ProcessStarted(IProcessThreadInfo threadInfo)
        {
            SetProcessThreadInfo(threadInfo);
            // Command state is only recomputed when WPF requeries; these events can arrive without
            // any input, so each handler forces a requery.
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ServiceStarted(IServiceThreadInfo threadInfo)
        {
            mainThreadInfo = threadInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_Stopping(IThreadInfo threadInfo)
        {
            SetThreadInfo(threadInfo);
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ProcessStopped(IProcessThreadInfo threadInfo)
        {
            SetProcessThreadInfo(threadInfo);
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ProcessPaused(IProcessThreadInfo threadInfo)
        {
            SetProcessThreadInfo(threadInfo);
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ProcessFinished(IProcessThreadInfo threadInfo, string result)
        {
            SetProcessThreadInfo(threadInfo);
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_InfoUpdate(IProcessThreadInfo threadInfo)
        {
            SetProcessThreadInfo(threadInfo);
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_AttachFailed(string attachErrors)
        {
            // A failed attach leaves no thread, which disables every command.
            mainThreadInfo = currentProcessThreadInfo = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_Attached(IProcessThreadInfo threadInfo, ProcessBase process)
        {
            // On attach the attached thread is both the main and the current thread, for services
            // and processes alike.
            mainThreadInfo = currentProcessThreadInfo = threadInfo;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_DebugModeEntered(ComponentDebugController.DebugModeEnteredArgs args)
        {
            // The service flag is fixed from the selection at entry and holds for the whole
            // session, so changing the selection while debugging does not change which rules
            // apply.
            isDebuggingService = IsServiceSelected();
            isServiceStarted = false;
            // Thread state from a previous session is cleared so no command is enabled before the
            // new attach arrives.
            mainThreadInfo = currentProcessThreadInfo = null;
            CommandManager.InvalidateRequerySuggested();

            bool IsServiceSelected() => controller.UIController.CurrentObject is Service;
        }

        private void DebugController_DebugModeExiting()
        {
            // Set before exit completes so resume and step are refused during the teardown;
            // DebugModeExited clears it.
            isFinishingDebug = true;
        }

        private void DebugController_DebugModeExited()
        {
            mainThreadInfo = currentProcessThreadInfo = null;
            isFinishingDebug = false;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ServiceStarting(string serviceName)
        {
            // Marked started as soon as starting is reported, so a second start is refused while
            // the service comes up.
            isServiceStarted = true;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ServiceStopped(string serviceName)
        {
            isServiceStarted = false;
            CommandManager.InvalidateRequerySuggested();
        }

        private void DebugController_ServicePauseRequested(string serviceName)
        {
            // No state changes here; the requery only lets pause and the step commands reflect the
            // request.
            CommandManager.InvalidateRequerySuggested();
        }

        private void SetThreadInfo(IThreadInfo threadInfo)
        {
            // A process thread goes through SetProcessThreadInfo so the service rule applies; any
            // other thread replaces the main thread directly.
            if (threadInfo is IProcessThreadInfo processThreadInfo)
            {
                SetProcessThreadInfo(processThreadInfo);
            }
            else
            {
                mainThreadInfo = threadInfo;
            }
        }

        private void SetProcessThreadInfo(IProcessThreadInfo threadInfo)
        {
            // When a service is debugged, mainThreadInfo stays the service thread and process
            // events only move currentProcessThreadInfo. This keeps start, stop and pause tied to
            // the service rather than to each process it runs.
            if (!isDebuggingService)
            {
                mainThreadInfo = threadInfo;
            }
            currentProcessThreadInfo = threadInfo;
        }

        private bool CanStart()
        {
            // With no attached debugger or no main thread yet, start is unavailable; this covers
            // the time between entering debug mode and attaching.
            if (!DebugController.IsDebuggerAttached || mainThreadInfo is null)
                return false;

            // A process can be started again only once its thread is stopped; a service can be
            // started whenever it is not already started, whatever the thread state.
            if (!isDebuggingService)
                return mainThreadInfo.IsStopped;

            return !isServiceStarted;
        }

        private bool CanStop()
        {
            return DebugController.IsDebuggerAttached && mainThreadInfo != null && mainThreadInfo.HasStarted && !mainThreadInfo.IsStopped;
        }

        private bool CanPause()
        {
            if (!DebugController.IsDebuggerAttached || mainThreadInfo is null)
                return false;

            // While a process thread has started and not stopped, pausing follows that thread and
            // is refused while it is stopping. Otherwise only a service whose main thread is
            // running can be paused.
            if (currentProcessThreadInfo is not null && currentProcessThreadInfo.HasStarted && !currentProcessThreadInfo.IsStopped)
                return currentProcessThreadInfo.IsRunning && !currentProcessThreadInfo.IsStopping;
            else
                return isDebuggingService && mainThreadInfo.IsRunning;
        }

        private bool CanStepOrResume()
        {
            // Resume and the step commands need a paused thread. They are also blocked once debug
            // mode has begun exiting.
            return DebugController.IsDebuggerAttached && !isFinishingDebug && currentProcessThreadInfo is not null &&
                  currentProcessThreadInfo.IsPaused;
        }

        private bool CanStepInto()
        {
            if (!CanStepOrResume())
                return false;

            var componentFunction = currentProcessThreadInfo.CurrentFunctionId == null ? null : controller.UIController.Get<Function>(currentProcessThreadInfo.CurrentFunctionId);
            return componentFunction != null && RunProcessHelpers.IsRunProcess(componentFunction.ComponentType);
        }
    }
}
