/*
 * Builds the main-window controller and wires its parts together, in order. The breakpoint and
 * logpoint controllers are created before the UIController, the debug controllers and the
 * UIController delegates that share them. The debug events are subscribed before the view, layout
 * and panes are set up. Events from both debug controllers feed into HandleProcessDebugInfoChange,
 * which passes thread info on to UIController.ProcessDebugThreadInfo. Two reactive subscriptions
 * on UIController.AllPropertyChanges close designers for removed processes and open designers for
 * newly added ones. When a solution closes, the controller waits for running deployments, records
 * the solution path and closes all designer windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Interfaces;
using Lanmeno.IxnoTo.UI.Commands;
using Lanmeno.IxnoTo.UI.Configuration;
using Lanmeno.IxnoTo.UI.Debug;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.IxnoTo.UI.Layout;
using Lanmeno.IxnoTo.UI.Windows.BusyWindow;
using Lanmeno.Beltaro.Domain.ReferenceFinding;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.Beltaro.Packages.Api.Client;

namespace Lanmeno.IxnoTo.UI
{
    internal sealed partial class MainViewController : IItemSelector
    {
        /// <summary>
        /// The settings store that the pass-through properties in the other partial file read and
        /// write.
        /// </summary>
        private readonly ConfigurationManager configurationManager;

        /// <summary>
        /// Assigned at the end of the constructor. The drag-and-drop indicator methods use it.
        /// </summary>
        private ProcessTabDragDrop processTabDragDrop;

        public MainViewController(MainView mainView, DebugPluginPackage debugPluginPackage, Installation.IApplicationContext context, ConfigurationManager configurationManager)
        {
            // Created first because the UIController delegates and both debug controllers below
            // share these same two instances.
            BreakpointsController = new BreakpointsController();
            LogpointsController = new LogpointsController();

            Context = context;
            this.configurationManager = configurationManager;

            // The nested LongRunningTaskManager makes slow tasks show a busy window.
            UIController = new Api.UIController(Context, new PackageLoadContextProvider(), debugPluginPackage)
            {
                LongRunningTaskManager = new LongRunningTaskManager()
            };
            SolutionDebugController = new SolutionDebugController(UIController, BreakpointsController, LogpointsController);
            // The component debugger gets the GetPackagesInUse method itself rather than the whole
            // UIController.
            ComponentDebugController = new ComponentDebugController(UIController.GetPackagesInUse, BreakpointsController, LogpointsController);
            // The saved directory is used only if it still exists on disk.
            if (Directory.Exists(DefaultSolutionDirectory))
            {
                UIController.CurrentSolutionDirectory = DefaultSolutionDirectory;
            }

            UIController.SolutionClosed += UIController_SolutionClosed;
            UIController.FindReferencesComplete += UIController_FindReferencesComplete;
            // UIController queries and changes breakpoints and logpoints only through these
            // delegates, so everything acts on the single pair of controllers created above.
            UIController.HasBreakpoint = BreakpointsController.HasBreakpoint;
            UIController.AddBreakpoint = BreakpointsController.AddBreakpoint;
            UIController.RemoveBreakpoint = BreakpointsController.RemoveBreakpoint;

            UIController.HasLogpoint = LogpointsController.HasLogpoint;
            UIController.AddLogpoint = LogpointsController.AddLogpoint;
            UIController.RemoveLogpoint = LogpointsController.RemoveLogpoint;

            UIController.IndicateInactiveProcessTabsForDragDrop += ShowInactiveProcessTabsForDragDrop;
            UIController.RemoveProcessTabDragDropIndicators += RemoveProcessTabDragDropIndicators;

            UICommands = new BeltaroUICommands(this);
            SolutionDebugCommands = new SolutionDebugCommands(this);
            ComponentDebugCommands = new ComponentDebugCommands(this);
            SolutionCommands = new SolutionCommands(this);
            SolutionCommands.ItemAdded += (sender, args) => UIController.HandleNewObject(args.Item);
            // The two debug controllers declare their events with different signatures, so lambdas
            // adapt both to the same enter, exiting and exit handling.
            SolutionDebugController.DebugModeEntered += (_, _) => HandleSolutionDebugModeEntered();
            SolutionDebugController.DebugModeExiting += (_, _) => DebugModeExiting?.Invoke(this, EventArgs.Empty);
            SolutionDebugController.DebugModeExited += (_, _) => HandleSolutionDebugModeExited();
            // Thread events are passed on only when they concern the active thread. Events from
            // other threads are ignored.
            SolutionDebugController.ActiveThreadChanged += (_, e) => HandleProcessDebugInfoChange(e.ActiveThread);
            SolutionDebugController.ThreadStarted += (_, e) =>
            {
                if (e.IsActiveThread)
                {
                    HandleProcessDebugInfoChange(e.ThreadInfo);
                }
            };
            SolutionDebugController.ThreadPaused += (_, e) =>
            {
                if (e.IsActiveThread)
                {
                    // A pause caused by an exception activates the debug output pane.
                    if (e.ThreadInfo.PauseReason == ProcessPauseReason.Exception)
                    {
                        DebugOutputDockContent.IsActive = true;
                    }
                    HandleProcessDebugInfoChange(e.ThreadInfo);
                }
            };
            SolutionDebugController.ThreadStopped += (_, e) =>
            {
                if (e.IsActiveThread)
                {
                    HandleProcessDebugInfoChange(e.ThreadInfo);
                }
            };
            SolutionDebugController.InfoUpdate += (_, e) => HandleProcessDebugInfoChange(e.ActiveThreadInfo);
            ComponentDebugController.DebugModeEntered += _ => HandleSolutionDebugModeEntered();
            ComponentDebugController.DebugModeExiting += () => DebugModeExiting?.Invoke(this, EventArgs.Empty);
            ComponentDebugController.DebugModeExited += HandleSolutionDebugModeExited;
            ComponentDebugController.ProcessStarted += HandleProcessDebugInfoChange;
            ComponentDebugController.InfoUpdate += HandleProcessDebugInfoChange;
            ComponentDebugController.ProcessPaused += threadInfo =>
            {
                if (threadInfo.PauseReason == ProcessPauseReason.Exception)
                {
                    DebugOutputDockContent.IsActive = true;
                }
                HandleProcessDebugInfoChange(threadInfo);
            };
            ComponentDebugController.ProcessStopped += HandleProcessDebugInfoChange;

            MainView = mainView;
            DockingLayout = new DockingLayout(this);
            LayoutConfiguration = WindowLayout.Initialize(Context);

            // Creates the panes, including the debug output pane used by the pause handlers above.
            InitializeChildWindows();

            // Matches only Remove actions on a service's Events or a container's Items. Other
            // collection actions, such as Replace or Reset, close no designers.
            UIController.AllPropertyChanges
                .Where(args => args.IsCollectionProperty && args.AsCollectionPropertyChangedEventArgs().EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove &&
                              ((args.Owner is Domain.Service && args.PropertyName == nameof(Domain.Service.Events)) ||
                               (args.Owner is Domain.ItemContainer && args.PropertyName == nameof(Domain.ItemContainer.Items))))
                .Subscribe(args => CloseItemDesigners(args.AsCollectionPropertyChangedEventArgs().EventArgs.OldItems.OfType<Domain.DomainItem>()));

            // IsAssignableFrom also matches subclasses of ItemContainer. Only added items of type
            // Domain.Process open designers.
            UIController.AllPropertyChanges
                .Where(args => typeof(Domain.ItemContainer).IsAssignableFrom(args.Owner.GetType()) && args.PropertyName == nameof(Domain.ItemContainer.Items) && args.IsCollectionProperty && args.AsCollectionPropertyChangedEventArgs().EventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                .Subscribe(args =>
                {
                    var newProcesses = args.AsCollectionPropertyChangedEventArgs().EventArgs.NewItems.OfType<Domain.Process>();
                    if (newProcesses.Any())
                    {
                        OpenProcessDesigners(newProcesses);
                    }
                });

            processTabDragDrop = new ProcessTabDragDrop();
        }

        private void UIController_SolutionClosed(string name, string path)
        {
            // Reads the field rather than the property so that no empty list is created just to
            // check it.
            if (deploymentManagers != null)
            {
                // Iterates over an array copy, so managers removed after finishing do not change
                // the collection while it is enumerated. Wait blocks the caller until every
                // manager has finished, one after another.
                Task.Run(async () =>
                {
                    foreach (var subscription in deploymentManagers.ToArray())
                    {
                        await subscription.FinishAsync();
                    }
                }).Wait();
            }

            // A solution without a path leaves the default directory and the recent list
            // unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                // The closed solution's folder becomes the default directory next time.
                configurationManager.DefaultSolutionDirectory = Path.GetDirectoryName(path);
                configurationManager.AddRecentSolutionFilePath(path);
            }

            MainView.CloseAllDesignerWindows();
        }

        private void UIController_FindReferencesComplete(string qualifiedPath, List<ReferenceFindingResult> results)
        {
            // The pane title shows the path that was searched for.
            FindReferencesDockContent.Title = $"References to {qualifiedPath}";
            FindReferencesDockContentVisible = true;
            FindReferencesDockContent.IsActive = true;
        }

        internal void ExitDebugMode()
        {
            // The component debugger is asked to exit whenever the solution debugger is not
            // debugging, even if neither is active.
            if (SolutionDebugController.IsDebugging)
            {
                SolutionDebugController.StartExitDebugMode();
            }
            else
            {
                ComponentDebugController.StartExitDebugMode();
            }
        }

        private void HandleSolutionDebugModeEntered()
        {
            UIController.IsDebugging = true;
            // The unstarted thread info is sent both on entering and on leaving debug mode, so
            // listeners see the same starting state each time.
            HandleProcessDebugInfoChange(DebugHost.UnstartedThreadInfo);
            DebugModeEntered?.Invoke(this, EventArgs.Empty);
        }

        private void HandleSolutionDebugModeExited()
        {
            UIController.IsDebugging = false;
            HandleProcessDebugInfoChange(DebugHost.UnstartedThreadInfo);
            DebugModeExited?.Invoke(this, EventArgs.Empty);
        }

        private void HandleProcessDebugInfoChange(IProcessThreadInfo threadInfo)
        {
            // Does nothing while no listener is assigned.
            UIController.ProcessDebugThreadInfo?.Invoke(threadInfo);
        }

        private class LongRunningTaskManager : Api.LongRunningTaskManager
        {
            protected override Task HandleLongRunningTaskAsync(string componentName, Task longRunningTask)
            {
                // The component name is passed to the busy window together with the task it waits
                // on.
                return BusyWindow.ShowWhenTaskTakesLongAsync(componentName, longRunningTask);
            }
        }
    }
}
