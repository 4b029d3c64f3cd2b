/*
 * Defines the routed commands of the main designer view and the handlers that enable and run them,
 * all working through the shared MainViewController and its UIController. Most CanExecute handlers
 * turn their command off while a debug session runs, and many also need a loaded solution or a
 * suitable current object. WPF routing calls an Executed handler only after its CanExecute handler
 * has set CanExecute to true, so several Execute handlers assume those checks held. The
 * enter-debug check also adds or removes the F5 key binding each time it is queried, so the
 * shortcut follows whether the current selection can be debugged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AvalonDock.Layout;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.UI.Windows.UpdateBeltaroPackagesWindow;
using Lanmeno.IxnoTo.UI.Windows.PackagesWindow;
using Lanmeno.IxnoTo.UI.Windows.DeployWindow;
using Process = Lanmeno.IxnoTo.Api.Model.Process;
using ProcessBaseParameter = Lanmeno.IxnoTo.Api.Model.ProcessBaseParameter;
using CustomType = Lanmeno.IxnoTo.Api.Model.CustomType;
using Function = Lanmeno.IxnoTo.Api.Model.Function;
using Setting = Lanmeno.IxnoTo.Api.Model.Setting;
using ServiceFunction = Lanmeno.IxnoTo.Api.Model.ServiceFunction;
using Solution = Lanmeno.IxnoTo.Api.Model.Solution;
using Service = Lanmeno.IxnoTo.Api.Model.Service;

namespace Lanmeno.IxnoTo.UI.Commands
{
    internal sealed class BeltaroUICommands
    {
        public static RoutedCommand Settings { get; } = new RoutedCommand();
        public static RoutedCommand Packages { get; } = new RoutedCommand();
        public static RoutedCommand UpdatePackages { get; } = new RoutedCommand();
        public static RoutedCommand Deploy { get; } = new RoutedCommand();
        public static RoutedCommand Export { get; } = new RoutedCommand();
        public static RoutedCommand EnterDebugMode { get; } = new RoutedCommand();
        public static RoutedCommand EnterDebugModeForSolution { get; } = new RoutedCommand();
        public static RoutedCommand ExitDebugMode { get; } = new RoutedCommand();
        public static RoutedCommand CloseEditorTab { get; } = new RoutedCommand();
        public static RoutedCommand FindReferences { get; } = new RoutedCommand();
        public static RoutedCommand ShowOutput { get; } = new RoutedCommand();
        public static RoutedCommand RunTests { get; } = new RoutedCommand();

        /// <summary>
        /// Shared by every handler for state checks and actions; the constructor rejects null, so
        /// handlers never test it.
        /// </summary>
        private readonly MainViewController controller;

        #region Constructors

        public BeltaroUICommands(MainViewController controller)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Awaits the parameterless solution creation, which builds a solution with a default
        /// process, so the settings designer opens only after creation has finished.
        /// </summary>
        public async void ExecuteSettings(object sender, ExecutedRoutedEventArgs e)
        {
            if (!controller.UIController.IsSolutionLoaded)
                await controller.SolutionCommands.ExecuteNewSolution();

            controller.MainView.GetSettingsDesignerAndSetIfNotExists();
        }

        public void CanExecutePackages(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging && controller.UIController.IsSolutionLoaded;
        }

        public void ExecuteUpdatePackages(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateBeltaroPackagesWindow.Display(controller.UIController);
        }

        public void CanExecuteUpdatePackages(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging && controller.UIController.IsSolutionLoaded;
        }

        public void ExecutePackages(object sender, ExecutedRoutedEventArgs e)
        {
            // Once the packages window is open, the add-plugins animation popup is turned off if
            // it is still running.
            PackagesWindow.Display(controller.UIController);

            // Press the button during animation
            if (controller.IsAddPluginsAnimationEnabled)
                controller.DisableAddPluginsAnimationPopup();
        }

        public void CanExecuteDeploy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging && controller.UIController.IsSolutionLoaded;
        }

        public void ExecuteDeploy(object sender, ExecutedRoutedEventArgs e)
        {
            DeployWindow.Display(controller);
        }

        public void CanExecuteExport(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging && controller.UIController.IsSolutionLoaded;
        }

        public void ExecuteExport(object sender, ExecutedRoutedEventArgs e)
        {
            controller.UIController.ExportSolution(null);
        }

        public void CanExecuteEnterDebugMode(object sender, CanExecuteRoutedEventArgs e)
        {
            // A solution can always be debugged. A process needs at least one function and a
            // service at least one event, so an empty service gives false and also removes F5.
            bool CanDebugCurrentObject()
            {
                return IsSolutionSelected() ||
                       (IsProcessSelected() && controller.UIController.CurrentProcess.Functions.Any()) ||
                       (IsServiceSelected() && controller.UIController.CurrentService.Events.Any());
            }

            e.CanExecute = !controller.IsDebugging && CanDebugCurrentObject();
            // Re-evaluated whenever WPF requeries commands, so F5 is bound only while this returns
            // true and unbound otherwise.
            if (e.CanExecute)
                controller.MainView.AddKeyBinding(e.Command, Key.F5, ModifierKeys.None);
            else
                controller.MainView.RemoveKeyBinding(e.Command);
        }

        public void ExecuteEnterDebugMode(object sender, ExecutedRoutedEventArgs e)
        {
            // The checks run in the same order as in CanExecuteEnterDebugMode, so the final branch
            // is reached only when a service with events is selected.
            if (IsSolutionSelected())
                controller.SolutionDebugController.StartEnterDebugMode(controller.UIController.CurrentSolution.DomainItem);
            else if (IsProcessSelected())
                controller.ComponentDebugController.StartEnterDebugModeForProcess(controller.UIController.CurrentProcess);
            else
                controller.ComponentDebugController.StartEnterDebugModeForService(controller.UIController.CurrentService);
        }
        
        public void CanExecuteEnterDebugModeForSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging && controller.UIController.CurrentSolution != null;
        }

        /// <summary>
        /// Unlike EnterDebugMode, enabling checks only that no session is running and a solution
        /// is present, so CurrentSolution is non-null here.
        /// </summary>
        public void ExecuteEnterDebugModeForSolution(object sender, ExecutedRoutedEventArgs e)
        {
            controller.SolutionDebugController.StartEnterDebugMode(controller.UIController.CurrentSolution.DomainItem);
        }

        public void CanExecuteExitDebugMode(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both debug controllers must be idle, so exit cannot be requested again while either
            // one is still stopping a session.
            e.CanExecute = controller.IsDebugging && !controller.SolutionDebugController.IsStopping && !controller.ComponentDebugController.IsStopping;
        }

        public void ExecuteExitDebugMode(object sender, ExecutedRoutedEventArgs e)
        {
            controller.ExitDebugMode();
        }

        public void CanExecuteCloseEditorTab(object sender, CanExecuteRoutedEventArgs e)
        {
            LayoutContent activeContent = controller.MainView.DockManager.Layout.ActiveContent;
            // A null active content fails the type test, so the command is off when nothing is
            // focused.
            e.CanExecute = activeContent is ADocumentContent;
        }

        public void ExecuteCloseEditorTab(object sender, ExecutedRoutedEventArgs e)
        {
            var activeContent = controller.MainView.DockManager.Layout.ActiveContent;
            // The active content is the ADocumentContent that enabled this command, so only editor
            // tabs are closed.
            activeContent.Close();
        }

        public void CanExecuteFindReferences(object sender, CanExecuteRoutedEventArgs e)
        {
            // References are never searched during debugging, whatever is selected.
            if (controller.IsDebugging)
            {
                e.CanExecute = false;
                return;
            }

            // If current object is process, process parameter, custom type, setting or service function
            // then we can always find references.
            if (controller.UIController.CurrentObject is Process ||
                controller.UIController.CurrentObject is ProcessBaseParameter ||
                controller.UIController.CurrentObject is CustomType ||
                controller.UIController.CurrentObject is Setting ||
                controller.UIController.CurrentObject is ServiceFunction)
            {
                e.CanExecute = true;
                return;
            }

            // If current object is a function, then determine whether it should be executed or not
            if (controller.UIController.CurrentObject is Function function)
            {
                // A function qualifies if it has a result or any of its execution paths has one. A
                // function with no result and no paths with results gives false.
                e.CanExecute = function.Result != null || function.ExecutionPaths.Any(p => p.Result != null);
            }
            else
            {
                e.CanExecute = false;
            }
        }

        public void ExecuteFindReferences(object sender, ExecutedRoutedEventArgs e)
        {
            var item = controller.UIController.CurrentObject;

            // Each enabled type maps to its own lookup. Parameters use
            // FindParametersResultReferences, and every other type uses a FindReferences overload.
            switch (item)
            {
                case Process process:
                    controller.UIController.FindReferences(process);
                    break;
                case ProcessBaseParameter parameter:
                    controller.UIController.FindParametersResultReferences(parameter);
                    break;
                case CustomType customType:
                    controller.UIController.FindReferences(customType);
                    break;
                case Function function:
                    controller.UIController.FindReferences(function);
                    break;
                case Setting setting:
                    controller.UIController.FindReferences(setting);
                    break;
                case ServiceFunction serviceFunction:
                    controller.UIController.FindReferences(serviceFunction);
                    break;
                default:
                    // Reached only for a type that CanExecuteFindReferences did not enable.
                    throw new Exception("Unhandled item type: " + item.GetType());
            }
        }

        public void CanExecuteShowOutput(object sender, CanExecuteRoutedEventArgs e)
        {
            if (controller.IsDebugging)
            {
                e.CanExecute = false;
                return;
            }
            
            // If the current object is a function, determine whether it should be executed or not
            if (controller.UIController.CurrentObject is Function function)
                e.CanExecute = function.Result != null || function.ExecutionPaths.Any(p => p.Result != null);
            else
                e.CanExecute = false;
        }

        public void ExecuteShowOutput(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows the output panel first and then activates it, so the panel is visible before
            // it takes focus.
            controller.OutputDockContent.Show();
            controller.OutputDockContent.IsActive = true;
        }

        public void CanExecuteRunTests(object sender, CanExecuteRoutedEventArgs e)
        {
            // A non-null current object is required because ExecuteRunTests reads its Id. A busy
            // test explorer blocks a second run.
            e.CanExecute = !controller.IsDebugging && !controller.TestExplorerDockContent.IsBusy &&
                           controller.UIController.CurrentObject != null;
        }

        public void ExecuteRunTests(object sender, ExecutedRoutedEventArgs e)
        {
            // A hidden test explorer is shown; an already visible but inactive one is only
            // activated.
            if (!controller.TestExplorerDockContentVisible)
                controller.TestExplorerDockContent.Show();
            else if (!controller.TestExplorerDockContent.IsActive)
                controller.TestExplorerDockContent.IsActive = true;

            controller.UIController.RunTestsForSelectedItem(controller.UIController.CurrentObject.Id);
        }

        #endregion

        #region Private methods

        private bool IsSolutionSelected()
        {
            return controller.UIController.CurrentObject is Solution;
        }

        private bool IsProcessSelected()
        {
            // Tests CurrentProcess rather than the type of CurrentObject, unlike the two
            // neighbouring checks.
            return controller.UIController.CurrentProcess != null;
        }

        private bool IsServiceSelected()
        {
            return controller.UIController.CurrentObject is Service;
        }

        #endregion
    }
}
