using System;
using System.Linq;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Windows.DeployWindow;
using Lanmeno.IxnoTo.UI.Windows.PackagesWindow;
using Lanmeno.IxnoTo.UI.Windows.UpdateBeltaroPackagesWindow;
using AvalonDock.Layout;
using Lanmeno.IxnoTo.Api;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// Implements various command handlers for the UI.
    /// </summary>
    public class BeltaroUICommands
    {
        public static readonly RoutedCommand Settings = new RoutedCommand();
        public static readonly RoutedCommand Packages = new RoutedCommand();
        public static readonly RoutedCommand UpdatePackages = new RoutedCommand();
        public static readonly RoutedCommand Deploy = new RoutedCommand();
        public static readonly RoutedCommand Export = new RoutedCommand();
        public static readonly RoutedCommand CloseEditorTab = new RoutedCommand();
        public static readonly RoutedCommand FindReferences = new RoutedCommand();
        public static readonly RoutedCommand ShowOutput = new RoutedCommand();

        private readonly MainViewController controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeltaroUICommands" /> class for the specified controller.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <exception cref="System.ArgumentNullException">controller</exception>
        public BeltaroUICommands(MainViewController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.controller = controller;
        }

        /// <summary>
        /// Executes the command to show the settings designer.
        /// </summary>
        /// <remarks>
        /// If the solution has not been opened, it is first created.
        /// </remarks>
        public async void ExecuteSettings(object sender, ExecutedRoutedEventArgs e)
        {
            // Settings belong to a solution, so a new solution is created first; the method awaits
            // it before opening the designer.
            if (!controller.UIController.IsSolutionLoaded)
            {
                await controller.SolutionCommands.ExecuteNewSolution();
            }

            // This reuses an existing settings designer or creates one if there is none.
            controller.MainView.GetSettingsDesignerAndSetIfNotExists();
        }

        /// <summary>
        /// Determines whether the Packages command can execute.
        /// </summary>
        public void CanExecutePackages(object sender, CanExecuteRoutedEventArgs e)
        {
            // Check the controller property.
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        /// <summary>
        /// Executes the command to show the update Beltaro Packages window.
        /// </summary>
        public void ExecuteUpdatePackages(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateBeltaroPackagesWindow.Display(controller.UIController);
        }

        /// <summary>
        /// Determines whether the UpdatePackages command can execute.
        /// </summary>
        public void CanExecuteUpdatePackages(object sender, CanExecuteRoutedEventArgs e)
        {
            // Check the controller property.
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        /// <summary>
        /// Executes the command to show the packages window.
        /// </summary>
        public void ExecutePackages(object sender, ExecutedRoutedEventArgs e)
        {
            PackagesWindow.Display(controller.UIController);

            // Disable add plugins animation popup if enabled
            if (controller.IsAddPluginsAnimationEnabled)
            {
                // Opening the packages window ends the add-plugins prompt, so the popup is not
                // shown again.
                controller.DisableAddPluginsAnimationPopup();
            }
        }

        /// <summary>
        /// Determines whether the deploy command can execute.
        /// </summary>
        public void CanExecuteDeploy(object sender, CanExecuteRoutedEventArgs e)
        {
            // Check the controller property.
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        /// <summary>
        /// Executes the command to show the deploy window.
        /// </summary>
        public void ExecuteDeploy(object sender, ExecutedRoutedEventArgs e)
        {
            DeployWindow.Display(controller);
        }

        /// <summary>
        /// Determines whether the export command can execute.
        /// </summary>
        public void CanExecuteExport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Check the controller property.
            e.CanExecute = !controller.DebugMode && controller.UIController.IsSolutionLoaded;
        }

        /// <summary>
        /// Executes the command to export the solution.
        /// </summary>
        public void ExecuteExport(object sender, ExecutedRoutedEventArgs e)
        {
            controller.UIController.ExportSolution();
        }

        /// <summary>
        /// Determines whether the CloseEditorTab command can execute.
        /// </summary>
        public void CanExecuteCloseEditorTab(object sender, CanExecuteRoutedEventArgs e)
        {
            LayoutContent activeContent = controller.MainView.DockManager.Layout.ActiveContent;
            // Only document tabs close this way; tool panes that are active do not enable the
            // command.
            e.CanExecute = activeContent != null && activeContent is ADocumentContent;
        }

        /// <summary>
        /// Executes the command to close the currently active editor tab.
        /// </summary>
        public void ExecuteCloseEditorTab(object sender, ExecutedRoutedEventArgs e)
        {
            // CanExecute has already checked that ActiveContent is a document, so it is not null
            // here.
            controller.MainView.DockManager.Layout.ActiveContent.Close();
        }

        /// <summary>
        /// Determines whether the FindReferences command can execute.
        /// </summary>
        public void CanExecuteFindReferences(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reference search is unavailable in debug mode, like the other editing commands.
            if (controller.DebugMode)
            {
                e.CanExecute = false;
                return;
            }

            UIItem CurrentObject = controller.UIController.CurrentObject;

            // Find references is available for processes, parameters, custom types, settings and results (including paths) only
            if (CurrentObject is Process
                || CurrentObject is ProcessBaseParameter
                || CurrentObject is CustomType
                || CurrentObject is Setting)
            {
                e.CanExecute = true;
                return;
            }
            else if (CurrentObject is Function function)
            {
                // A function qualifies only when it or one of its execution paths produces a
                // result; a function with neither has nothing to reference.
                e.CanExecute = function.Result != null || function.ExecutionPaths.Any(p => p.Result != null);
                return;
            }

            e.CanExecute = false;
        }

        /// <summary>
        /// Executes the command to find references for the currently selected object.
        /// </summary>
        public void ExecuteFindReferences(object sender, ExecutedRoutedEventArgs e)
        {
            // The order of the type checks matters only if an object matches more than one type;
            // the first match decides which search runs.
            UIItem CurrentObject = controller.UIController.CurrentObject;

            if (CurrentObject is Process process)
            {
                controller.UIController.FindReferences(process);
            }
            else if (CurrentObject is ProcessBaseParameter parameter)
            {
                // Parameters use their own search, which looks for references to the parameter's
                // result.
                controller.UIController.FindParametersResultReferences(parameter);
            }
            else if (CurrentObject is CustomType customType)
            {
                controller.UIController.FindReferences(customType);
            }
            else if (CurrentObject is Function function)
            {
                controller.UIController.FindReferences(function);
            }
            else if (CurrentObject is Setting setting)
            {
                controller.UIController.FindReferences(setting);
            }
        }

        /// <summary>
        /// Determines whether the ShowOutput command can execute.
        /// </summary>
        public void CanExecuteShowOutput(object sender, CanExecuteRoutedEventArgs e)
        {
            if (controller.DebugMode)
            {
                e.CanExecute = false;
                return;
            }
            
            // Show output is available for functions and their execution paths only.
            Function function = controller.UIController.CurrentObject as Function;
            if (function != null)
            {
                // Uses the same result test as FindReferences, so the output editor opens only for
                // a function that produces something.
                e.CanExecute = function.Result != null || function.ExecutionPaths.Any(p => p.Result != null);
                return;
            }

            e.CanExecute = false;
        }

        /// <summary>
        /// Executes the command to show the output editor.
        /// </summary>
        public void ExecuteShowOutput(object sender, ExecutedRoutedEventArgs e)
        {
            controller.OutputEditorForm.Show();
            // Making it active brings the editor into focus even if it was already open.
            controller.OutputEditorForm.IsActive = true;
        }
    }
}
