/*
 * Handles the routed commands that add a solution, folder, process, service, custom type or test
 * project, and that import custom types. CanExecute handlers read state from
 * controller.UIController, such as debug mode and the current solution, folder or test project.
 * Most Execute handlers open a ProgressWindow, create a solution first if none is open, then call
 * a private method. That method adds the item under the current folder, test project or solution,
 * selects it through OnItemAdded and usually expands its parent and logs an analytics event.
 * Listeners learn of each new item through the ItemAdded event.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Editors.CustomTypeImportEditor;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Windows.ProgressWindow;

namespace Lanmeno.IxnoTo.UI
{
    public class SolutionCommands
    {
        #region Fields

        /// <summary>
        /// A RoutedCommand does no work itself; the public CanExecute and Execute methods below
        /// only run once command bindings attach them to these shared instances.
        /// </summary>
        public static readonly RoutedCommand NewSolution = new RoutedCommand();
        public static readonly RoutedCommand NewFolder = new RoutedCommand();
        public static readonly RoutedCommand NewProcess = new RoutedCommand();
        public static readonly RoutedCommand NewService = new RoutedCommand();
        public static readonly RoutedCommand NewCustomType = new RoutedCommand();
        public static readonly RoutedCommand ImportCustomType = new RoutedCommand();
        public static readonly RoutedCommand AddTestProject = new RoutedCommand();
        public static readonly RoutedCommand HasCurrentSolution = new RoutedCommand();

        /// <summary>
        /// Raised by OnItemAdded after the new item has been selected.
        /// </summary>
        public event EventHandler<ItemAddedEventArgs> ItemAdded;

        private readonly MainViewController controller;

        #endregion

        #region Constructor

        /// <summary>
        /// The controller is required because every handler reads its UIController.
        /// </summary>
        internal SolutionCommands(MainViewController controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");            

            this.controller = controller;
        }

        #endregion

        #region Event handlers

        public void CanExecuteNewSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            // Creating a solution is blocked while debug mode is on.
            e.CanExecute = !controller.UIController.DebugMode;
        }

        /// <summary>
        /// Must be async void to match the routed event handler signature; exceptions are caught
        /// inside the Task overload, so none escape here.
        /// </summary>
        public async void ExecuteNewSolution(object sender, ExecutedRoutedEventArgs e)
        {
            await ExecuteNewSolution();
        }

        /// <summary>
        /// Creates the solution with a default process (true). solutionCreatedAction is attached
        /// only on success and only to the window's Closed event, so it runs when the progress
        /// window closes, not straight away. Any exception, including from the creation call, is
        /// shown in a message box.
        /// </summary>
        public async Task ExecuteNewSolution(Action solutionCreatedAction = null)
        {
            try
            {
                using (var progressWindow = new ProgressWindow())
                {
                    if (await controller.UIController.StartNewSolutionAsync(progressWindow.Progress, progressWindow.Token, true))
                    {
                        DesignerAnalyticsSolutions.SolutionCreated(DesignerAnalyticsClient.Log);
                        if (solutionCreatedAction != null)
                            progressWindow.Closed += (_, __) => solutionCreatedAction();
                    }
                }
            }
            catch (Exception exception)
            {
                UIHelpers.ShowErrorMessageBox(exception);
            }
        }

        public void CanExecuteNewEntityOnItemContainer(object sender, CanExecuteRoutedEventArgs e)
        {
            // New entities need a place to go: either a current solution or a current folder, and
            // never in debug mode.
            e.CanExecute = !controller.UIController.DebugMode && (controller.UIController.CurrentSolution != null || controller.UIController.CurrentFolder != null);
        }

        public void CanExecuteNewEntity(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.UIController.DebugMode;
        }

        /// <summary>
        /// The progress window lives only for this await and is disposed once the solution check
        /// and the action finish.
        /// </summary>
        public async void ExecuteNewFolder(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(
                    progressWindow.Progress, progressWindow.Token,
                    ExecuteNewFolder
                );
        }

        public async void ExecuteNewProcess(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(
                    progressWindow.Progress, progressWindow.Token, 
                    ExecuteNewProcess
                );
        }

        public async void ExecuteNewService(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must carry an ItemDescriptor for the service type; the check runs
            // before any progress window opens.
            if (e.Parameter == null)
                throw new Exception("No service type specified.");
            ItemDescriptor serviceDescriptor = e.Parameter as ItemDescriptor;

            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(
                    progressWindow.Progress, progressWindow.Token,
                    () => ExecuteNewService(serviceDescriptor: serviceDescriptor)
                );
        }

        public async void ExecuteNewCustomType(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(
                    progressWindow.Progress, progressWindow.Token,
                    ExecuteNewCustomType
                );
        }

        public void ExecuteImportCustomType(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns when the import dialog yields false; otherwise its status and xml go to the
            // chosen container.
            if (!CustomTypeImport.Display(out string status, out string xml))
                return;

            CustomType[] customTypes = null;

            // Container priority is folder, then test project, then solution; with none of them,
            // customTypes stays null and nothing is added. Unlike the other commands, no solution
            // is created here.
            if (controller.UIController.CurrentFolder != null)
                customTypes = controller.UIController.CurrentFolder.ImportCustomType(status, xml);
            else if (controller.UIController.CurrentTestProject != null)
                customTypes = controller.UIController.CurrentTestProject.ImportCustomType(status, xml);
            else if (controller.UIController.CurrentSolution != null)
                customTypes = controller.UIController.CurrentSolution.ImportCustomType(status, xml);

            // Only the first imported type is selected and one analytics event is logged, whatever
            // the count; an import of three types selects the first of them.
            if ((customTypes != null) && customTypes.Any())
            {
                OnItemAdded(customTypes[0]);
                DesignerAnalyticsSolutions.CustomTypeImported(DesignerAnalyticsClient.Log);
            }
        }

        public void CanExecuteHasCurrentSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (controller.UIController.CurrentSolution != null);
        }

        /// <summary>
        /// Does nothing; only the CanExecute result of this command matters.
        /// </summary>
        public void ExecuteHasCurrentSolution(object sender, ExecutedRoutedEventArgs e)
        {

        }

        public void CanExecuteAddTestProject(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only enabled while the open solution has no test project yet, so a solution gets at
            // most one.
            e.CanExecute = 
                controller.UIController.CurrentSolution != null &&
                controller.UIController.CurrentSolution.HasTestProject == false;
        }

        public async void ExecuteAddTestProject(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
                await ExecuteNewSolutionIfNoneExists(
                    progressWindow.Progress, progressWindow.Token,
                    ExecuteAddTestProject
                );
        }

        #endregion

        #region Methods

        /// <summary>
        /// IsSelected is set before the event fires, so subscribers already see the new item as
        /// selected.
        /// </summary>
        private void OnItemAdded(UIItem item)
        {
            item.IsSelected = true;
            ItemAdded?.Invoke(this, new ItemAddedEventArgs(item));
        }

        /// <summary>
        /// Unlike the public overload, this has no try/catch and lets the caller choose whether a
        /// default process is created.
        /// </summary>
        private async Task ExecuteNewSolution(IProgress<string> progress, CancellationToken token, bool createDefaultProcess)
        {
            if (await controller.UIController.StartNewSolutionAsync(progress, token, createDefaultProcess))
                DesignerAnalyticsSolutions.SolutionCreated(DesignerAnalyticsClient.Log);
        }

        private async Task ExecuteNewSolutionIfNoneExists(IProgress<string> progress, CancellationToken token, Action action)
        {
            // With a solution already open, nothing is reported to progress and the action runs at
            // once.
            if (controller.UIController.CurrentSolution == null)
            {
                // Passing false creates the solution without a default process, so the item the
                // user asked for is the only one added.
                await ExecuteNewSolution(progress, token, false);
                if (controller.UIController.CurrentSolution == null)
                    return;
            }
            // The action is skipped when no solution was open and creation failed or was cancelled,
            // so each action can dereference CurrentSolution.
            action?.Invoke();
        }

        /// <summary>
        /// Adds under the current folder, else the solution's test project when a test project is
        /// current, else the solution root.
        /// </summary>
        private void ExecuteNewProcess()
        {
            Process process;

            if (controller.UIController.CurrentFolder != null)
                process = controller.UIController.CurrentFolder.AddProcess();
            else if (controller.UIController.CurrentTestProject != null)
                process = controller.UIController.CurrentSolution.TestProject.AddProcess();
            else
                process = controller.UIController.CurrentSolution.AddProcess();

            OnItemAdded(process);
            // Expands the parent so the new, selected process is shown in the tree.
            process.Parent.IsExpanded = true;
            DesignerAnalyticsSolutions.ProcessCreated(DesignerAnalyticsClient.Log);
        }

        /// <summary>
        /// Uses the same priority as new processes, but adds to CurrentTestProject directly rather
        /// than going through CurrentSolution.TestProject.
        /// </summary>
        private void ExecuteNewCustomType()
        {
            CustomType customType;

            if (controller.UIController.CurrentFolder != null)
                customType = controller.UIController.CurrentFolder.AddCustomType();
            else if (controller.UIController.CurrentTestProject != null)
                customType = controller.UIController.CurrentTestProject.AddCustomType();
            else
                customType = controller.UIController.CurrentSolution.AddCustomType();

            OnItemAdded(customType);
            // The parent is expanded so the new custom type is shown under it.
            customType.Parent.IsExpanded = true;
            DesignerAnalyticsSolutions.CustomTypeCreated(DesignerAnalyticsClient.Log);
        }

        private void ExecuteNewFolder()
        {
            Folder folder;

            // Nested folders are allowed: with a current folder, the new folder goes inside it.
            if (controller.UIController.CurrentFolder != null)
                folder = controller.UIController.CurrentFolder.AddFolder();
            else if (controller.UIController.CurrentTestProject != null)
                folder = controller.UIController.CurrentSolution.TestProject.AddFolder();
            else
                folder = controller.UIController.CurrentSolution.AddFolder();

            OnItemAdded(folder);
            folder.Parent.IsExpanded = true;
            DesignerAnalyticsSolutions.FolderCreated(DesignerAnalyticsClient.Log);
        }

        /// <summary>
        /// There is no test-project branch here: when no folder is current, the service always goes
        /// to the solution root, even if a test project is current.
        /// </summary>
        private void ExecuteNewService(ItemDescriptor serviceDescriptor)
        {
            Service service;

            if (controller.UIController.CurrentFolder != null)
                service = controller.UIController.CurrentFolder.AddService(serviceDescriptor);
            else
                service = controller.UIController.CurrentSolution.AddService(serviceDescriptor);

            OnItemAdded(service);
            // Expands the service itself rather than its parent, unlike the other item types.
            service.IsExpanded = true;
            // The service's full type name is sent with the analytics event.
            DesignerAnalyticsSolutions.ServiceCreated(
                DesignerAnalyticsClient.Log, serviceDescriptor.FullTypeName
            );
        }

        /// <summary>
        /// Runs only after a solution exists; nothing is expanded and no analytics event is logged
        /// for a new test project.
        /// </summary>
        private void ExecuteAddTestProject()
        {
            TestProject testProject = controller.UIController.CurrentSolution.AddTestProject();
            OnItemAdded(testProject);
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// Carries the newly added item to ItemAdded subscribers; Item is only set by the
        /// constructor.
        /// </summary>
        public class ItemAddedEventArgs : EventArgs
        {
            public ItemAddedEventArgs(UIItem item)
            {
                Item = item;
            }

            public UIItem Item { get; private set; }
        }

        #endregion
    }
}
