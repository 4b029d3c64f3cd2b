/*
 * Holds the solution debugger's routed commands and their CanExecute and Executed handlers,
 * passing every action to the SolutionDebugController reached through the MainViewController. The
 * constructor subscribes to that controller's attach, thread and service events. Each handler
 * calls CommandManager.InvalidateRequerySuggested so WPF re-runs the CanExecute handlers whenever
 * debugger state changes. The CanExecute handlers for resume, step over and step into also add or
 * remove the F5, F10 and F11 key bindings on the main view, so each key is bound only while its
 * command is available.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.UI.Debug;

namespace Lanmeno.IxnoTo.UI.Commands
{
  internal sealed class SolutionDebugCommands
  {
    public static RoutedCommand StartService { get; } = new RoutedCommand();
    public static RoutedCommand StopService { get; } = new RoutedCommand();
    public static RoutedCommand StartThread { get; } = new RoutedCommand();
    public static RoutedCommand ResumeActiveThread { get; } = new RoutedCommand();
    public static RoutedCommand PauseActiveThread { get; } = new RoutedCommand();
    public static RoutedCommand StopActiveThread { get; } = new RoutedCommand();
    public static RoutedCommand StepOver { get; } = new RoutedCommand();
    public static RoutedCommand StepInto { get; } = new RoutedCommand();

    private readonly MainViewController controller;

    /// <summary>
    /// This is an expression-bodied property, so it is read from the controller on every access
    /// rather than cached.
    /// </summary>
    private SolutionDebugController DebugController => controller.SolutionDebugController;

    private Lanmeno.IxnoTo.Api.Debug.IProcessThreadInfo ActiveThread => DebugController.ActiveThread;

    public SolutionDebugCommands(MainViewController controller)
    {
      this.controller = controller ?? throw new ArgumentNullException(nameof(controller));

      DebugController.Attached += DebugController_Attached;
      DebugController.ActiveThreadChanged += (_, _) => CommandManager.InvalidateRequerySuggested();
      DebugController.ThreadPaused += DebugController_ThreadPaused;
      DebugController.ThreadStopped += DebugController_ThreadStopped;
      DebugController.ServiceStarting += (_, _) => CommandManager.InvalidateRequerySuggested();
      DebugController.ServiceStarted += (_, _) => CommandManager.InvalidateRequerySuggested();
      DebugController.ServiceStartFailed += (_, _) => CommandManager.InvalidateRequerySuggested();
      DebugController.ServiceStopped += (_, _) => CommandManager.InvalidateRequerySuggested();
      DebugController.ServiceStopFailed += (_, _) => CommandManager.InvalidateRequerySuggested();
    }

    public void ExecuteStartService(object sender, ExecutedRoutedEventArgs e)
    {
      // This assumes CurrentService is non-null, which CanExecuteStartService checks before the
      // command can run.
      DebugController.StartService(controller.UIController.CurrentService.DomainItem);
    }

    public void CanExecuteStartService(object sender, CanExecuteRoutedEventArgs e)
    {
      // Start is offered only while the selected service is not active. Stop, below, checks
      // IsServiceRunning instead.
      e.CanExecute = DebugController.IsDebuggerAttached && controller.UIController.CurrentService != null &&
                     !DebugController.IsServiceActive(controller.UIController.CurrentService.DomainItem);
    }

    public void ExecuteStopService(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.StopService(controller.UIController.CurrentService.DomainItem);
    }

    public void CanExecuteStopService(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = DebugController.IsDebuggerAttached && controller.UIController.CurrentService != null &&
                     DebugController.IsServiceRunning(controller.UIController.CurrentService.DomainItem);
    }

    public void CanExecuteStartThread(object sender, CanExecuteRoutedEventArgs e)
    {
      // A process with no functions gives a thread nothing to run, so the command stays disabled.
      e.CanExecute = DebugController.IsDebuggerAttached && controller.UIController.CurrentProcess != null &&
                     controller.UIController.CurrentProcess.Functions.Any();
    }

    public void ExecuteStartThread(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.StartThread(controller.UIController.CurrentProcess.DomainItem);
    }

    public void CanExecuteResumeActiveThread(object sender, CanExecuteRoutedEventArgs e)
    {
      // F5 is bound to resume only while the active thread is paused. Otherwise the key is
      // released.
      e.CanExecute = CanStepOrResume();
      if (e.CanExecute)
        controller.MainView.AddKeyBinding(ResumeActiveThread, Key.F5, default);
      else
        controller.MainView.RemoveKeyBinding(ResumeActiveThread);
    }

    public void ExecuteResumeActiveThread(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.ResumeActiveThread();
    }

    public void CanExecutePauseActiveThread(object sender, CanExecuteRoutedEventArgs e)
    {
      // Pausing needs a thread that is running and not already on its way to stopping.
      e.CanExecute = DebugController.IsDebuggerAttached && ActiveThread != null &&
                     ActiveThread.IsRunning && !ActiveThread.IsStopping;
    }

    public void ExecutePauseActiveThread(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.PauseActiveThread();
    }

    public void CanExecuteStopActiveThread(object sender, CanExecuteRoutedEventArgs e)
    {
      // Stopping is allowed from the moment the thread starts until it has stopped, which includes
      // while it is paused.
      e.CanExecute = DebugController.IsDebuggerAttached && ActiveThread != null &&
                     ActiveThread.HasStarted && !ActiveThread.IsStopped;
    }

    public void ExecuteStopActiveThread(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.StopActiveThread();
    }

    public void CanExecuteStepOver(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanStepOrResume();
      if (e.CanExecute)
      {
        // F10 is taken over from ComponentDebugCommands.StepOver while solution stepping is
        // available, so the key drives this command only.
        controller.MainView.AddKeyBinding(e.Command, Key.F10, default);
        controller.MainView.RemoveKeyBinding(ComponentDebugCommands.StepOver);
      }
      else
        controller.MainView.RemoveKeyBinding(e.Command);
    }

    public void ExecuteStepOver(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.StepOver();
    }

    public void CanExecuteStepInto(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = CanStepInto();
      if (e.CanExecute)
      {
        // F11 is moved from ComponentDebugCommands.StepInto in the same way that F10 is moved for
        // step over.
        controller.MainView.AddKeyBinding(e.Command, Key.F11, default);
        controller.MainView.RemoveKeyBinding(ComponentDebugCommands.StepInto);
      }
      else
        controller.MainView.RemoveKeyBinding(e.Command);
    }

    public void ExecuteStepInto(object sender, ExecutedRoutedEventArgs e)
    {
      DebugController.StepInto();
    }

    private void DebugController_Attached(object sender, EventArgs e)
    {
      CommandManager.InvalidateRequerySuggested();
    }

    private void DebugController_ThreadPaused(object sender, SolutionDebugController.ThreadEventArgs e)
    {
      // Every CanExecute check here reads only ActiveThread, so a pause on any other thread
      // changes no command and the requery is skipped.
      if (e.IsActiveThread)
        CommandManager.InvalidateRequerySuggested();
    }

    private void DebugController_ThreadStopped(object sender, SolutionDebugController.ThreadEventArgs e)
    {
      if (e.IsActiveThread)
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Stepping and resuming need the active thread to be paused.
    /// </summary>
    private bool CanStepOrResume()
    {
      // ActiveThread is checked for null before IsPaused is read. With no active thread, stepping
      // and resuming are disabled.
      return DebugController.IsDebuggerAttached && ActiveThread != null && ActiveThread.IsPaused;
    }

    /// <summary>
    /// Stepping into requires the current function to be a run-process component.
    /// </summary>
    private bool CanStepInto()
    {
      if (!CanStepOrResume())
        return false;
      else
      {
        // A null CurrentFunctionId yields no function, and step into is then disabled. For
        // example, if the paused thread sits in a function whose ComponentType is a run-process
        // type, step into is enabled and F11 is bound.
        var currentFunction = ActiveThread.CurrentFunctionId == null ? null : controller.UIController.Get<Lanmeno.IxnoTo.Api.Model.Function>(ActiveThread.CurrentFunctionId);
        return currentFunction != null && RunProcessHelpers.IsRunProcess(currentFunction.ComponentType);
      }
    }
  }
}
