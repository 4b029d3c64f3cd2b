/*
 * Handlers for a set of static WPF routed commands that drive the main window: settings, package
 * management, deployment, closing the active editor tab, finding references and showing output.
 * Each CanExecute handler reads the MainViewController's state when WPF queries it, so a command's
 * availability follows debug mode, whether a solution is loaded and the current selection. The
 * matching Executed handlers pass the work to the controller, its UI controller or a window's
 * static Display method.
 */
using AvalonDock.Layout;
using System;
using System.Linq;
using System.Windows.Input;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Windows.DeployWindow;
using Lanmeno.IxnoTo.Process.Windows.PackagesWindow;
using Lanmeno.IxnoTo.Process.Windows.UpdatePluginsWindow;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// Provides a bindable set of RoutedCommand objects.
    /// </summary>
    public class BeltaroUICommands
    {
        /// <summary>
        /// Each command is a distinct static instance shared by every BeltaroUICommands object; a
        /// command reaches the methods below only once a handler pair is bound to it.
        /// </summary>
        public static readonly RoutedCommand Settings = new RoutedCommand();
        public static readonly RoutedCommand Packages = new RoutedCommand();
        public static readonly RoutedCommand UpdatePackages = new RoutedCommand();
        public static readonly RoutedCommand Deploy = new RoutedCommand();
        public static readonly RoutedCommand CloseEditorTab = new RoutedCommand();
        public static readonly RoutedCommand FindReferences = new RoutedCommand();
        public static readonly RoutedCommand ShowOutput = new RoutedCommand();
        
        /// <summary>
        /// Set once in the constructor and never null afterwards, so no handler checks it.
        /// </summary>
        MainViewController controller;

        /// <summary>
        /// Create a new Beltaro UI command object.
        /// </summary>
        /// <param name="controller">The main view controller.</param>
        public BeltaroUICommands(MainViewController controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            this.controller = controller;
        }

        #region Settings

        /// <summary>
        /// With no solution loaded, the new-solution flow is awaited first, so the settings
        /// designer is fetched or created only after that flow completes.
        /// </summary>
        public async void ExecuteSettings(object sender, ExecutedRoutedEventArgs e)
        {
            if (!controller.UIController.IsSolutionLoaded)
            {
                // If no solution is loaded, initally take the user to new project screen
                await controller.SolutionCommands.ExecuteNewSolution();
            }

            controller.MainView.GetSettingsDesignerAndSetIfNotExists();
        }

        #endregion

        #region Packages

        public void CanExecutePackages(object sender, CanExecuteRoutedEventArgs e)
        {
            // Packages, UpdatePackages and Deploy share this gate: disabled while debugging or
            // when no solution is open.
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        public void ExecuteUpdatePackages(object sender, ExecutedRoutedEventArgs e)
        {
            UpdatePluginsWindow.Display(controller.UIController);
        }

        public void CanExecuteUpdatePackages(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        public void ExecutePackages(object sender, ExecutedRoutedEventArgs e)
        {
            PackagesWindow.Display(controller.UIController);
            // Opening the packages window also turns off the add-plugins animation popup if it is
            // still enabled.
            if (controller.IsAddPluginsAnimationEnabled)
            {
                controller.DisableAddPluginsAnimationPopup();
            }
        }

        public void CanExecuteDeploy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        public void ExecuteDeploy(object sender, ExecutedRoutedEventArgs e)
        {
            DeployWindow.Display(controller);
        }

        #endregion

        #region Close Editor Tab

        public void CanExecuteCloseEditorTab(object sender, CanExecuteRoutedEventArgs e)
        {
            LayoutContent content = controller.MainView.DockManager.Layout.ActiveContent;
            // Only document tabs qualify, so tool panes are not closed by this command; with no
            // active content the command is disabled.
            e.CanExecute = ((content != null) && (content is ADocumentContent));
        }

        public void ExecuteCloseEditorTab(object sender, ExecutedRoutedEventArgs e)
        {
            // Relies on CanExecuteCloseEditorTab having found an active document; ActiveContent is
            // read again here at execution time.
            controller.MainView.DockManager.Layout.ActiveContent.Close();
        }

        #endregion

        #region Find References

        public void CanExecuteFindReferences(object sender, CanExecuteRoutedEventArgs e)
        {
            if (controller.DebugMode)
            {
                e.CanExecute = false;
                return;
            }

            UIItem currentObject = controller.UIController.CurrentObject;
            // Processes, custom types and settings always allow the search; a function allows it
            // only if it has an output itself or on at least one execution path, so a function
            // with two paths whose Output is null and no own Output yields false.
            if (currentObject is API.Model.Process || currentObject is CustomType || currentObject is Setting)
            {
                e.CanExecute = true;
            }
            else if (currentObject is Function)
            {
                Function function = (Function)currentObject;
                e.CanExecute = ((function.Output != null) || function.ExecutionPaths.Any(p => p.Output != null));
            }
            else
            {
                e.CanExecute = false;
            }
        }

        public void ExecuteFindReferences(object sender, ExecutedRoutedEventArgs e)
        {
            UIItem currentObject = controller.UIController.CurrentObject;
            // The casts select the matching FindReferences overload; any other selection type does
            // nothing, which matches CanExecute reporting false for it.
            if (currentObject is API.Model.Process)
                controller.UIController.FindReferences((API.Model.Process)currentObject);
            else if (currentObject is CustomType)
                controller.UIController.FindReferences((CustomType)currentObject);
            else if (currentObject is Function)
                controller.UIController.FindReferences((Function)currentObject);
            else if (currentObject is Setting)
                controller.UIController.FindReferences((Setting)currentObject);
        }

        #endregion

        #region Show Output

        public void CanExecuteShowOutput(object sender, CanExecuteRoutedEventArgs e)
        {
            if (controller.DebugMode)
            {
                e.CanExecute = false;
                return;
            }

            Function function = controller.UIController.CurrentObject as Function;
            if (function != null)
            {
                // Uses the same output test that CanExecuteFindReferences applies to functions.
                e.CanExecute = ((function.Output != null) || function.ExecutionPaths.Any(p => p.Output != null));
            }
            else
            {
                e.CanExecute = false;
            }
        }

        public void ExecuteShowOutput(object sender, ExecutedRoutedEventArgs e)
        {
            // Shown first, then activated, so the output editor comes to the front.
            controller.OutputEditorForm.Show();
            controller.OutputEditorForm.IsActive = true;
        }

        #endregion
    }
}
