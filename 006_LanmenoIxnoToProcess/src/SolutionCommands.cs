/*
 * Handles the designer's routed commands for creating solutions, projects, folders, processes,
 * services and custom types, and for importing custom types. Creation commands run under a
 * ProgressWindow whose progress reporter and cancellation token are passed to the async
 * solution-creation path. Item commands first make sure a solution with at least one project
 * exists, then add the item to the current folder, else the current project, else the solution's
 * first project. Each added item is selected, announced through ItemAdded and recorded with an
 * analytics event. HasCurrentSolution and HasCurrentProject do nothing when executed and matter
 * only through their enabled state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.IxnoTo.API.Analytics;
using Lanmeno.IxnoTo.API.Editors.CustomTypeImportEditor;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Windows.ProgressWindow;

namespace Lanmeno.IxnoTo.Process
{
    public class SolutionCommands
    {
        public static readonly RoutedCommand NewSolution = new RoutedCommand();
        public static readonly RoutedCommand NewProject = new RoutedCommand();
        public static readonly RoutedCommand NewFolder = new RoutedCommand();
        public static readonly RoutedCommand NewProcess = new RoutedCommand();
        public static readonly RoutedCommand NewService = new RoutedCommand();
        public static readonly RoutedCommand NewCustomType = new RoutedCommand();
        public static readonly RoutedCommand ImportCustomType = new RoutedCommand();        
        /// <summary>
        /// These two commands have empty Execute handlers; only their CanExecute results, telling
        /// whether a solution or project is current, are used.
        /// </summary>
        public static readonly RoutedCommand HasCurrentSolution = new RoutedCommand();
        public static readonly RoutedCommand HasCurrentProject = new RoutedCommand();

        /// <summary>
        /// Carries the newly created or imported item to ItemAdded subscribers.
        /// </summary>
        public class ItemAddedEventArgs : EventArgs
        {
            public ItemAddedEventArgs(UIItem item)
            {
                Item = item;
            }

            public UIItem Item { get; private set; }
        }

        /// <summary>
        /// Raised after the item has already been marked as selected.
        /// </summary>
        public event EventHandler<ItemAddedEventArgs> ItemAdded;

        private MainViewController controller;

        internal SolutionCommands(MainViewController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            this.controller = controller;
        }

        public void CanExecuteNewSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            // Solution creation, like project creation, is disabled in debug mode.
            e.CanExecute = !controller.UIController.DebugMode;
        }

        public async void ExecuteNewSolution(object sender, ExecutedRoutedEventArgs e)
        {
            await ExecuteNewSolution();
        }

        /// <summary>
        /// Creates a solution with a default process. The optional callback is attached to the
        /// progress window's Closed event only after StartNewSolutionAsync returns true, so it runs
        /// when that window closes and never after a false result.
        /// </summary>
        public async Task ExecuteNewSolution(Action solutionCreatedAction = null)
        {
            using (var progressWindow = new ProgressWindow())
            {
                if(await controller.UIController.StartNewSolutionAsync(progressWindow.Progress, progressWindow.Token, true))
                {
                    DesignerAnalyticsSolutions.SolutionCreated(DesignerAnalyticsClient.Log);

                    if (solutionCreatedAction != null)
                    {
                        progressWindow.Closed += delegate
                        {
                            solutionCreatedAction();
                        };
                    }
                }
            }
        }
 
        public void CanExecuteNewProject(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.UIController.DebugMode;
        }

        public async void ExecuteNewProject(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
            {
                // Passes true, so a project requested directly gets a default process, unlike the
                // project made implicitly for a folder, process, service or custom type.
                await ExecuteNewProject(progressWindow.Progress, progressWindow.Token, true);
            }
        }

        public void CanExecuteNewEntityOnItemContainer(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when a project or folder is current, so there is a container to add to.
            e.CanExecute = !controller.UIController.DebugMode && (controller.UIController.CurrentProject != null || 
                controller.UIController.CurrentFolder != null);
        }

        public void CanExecuteNewEntity(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled outside debug mode when a non-solution object is selected or the solution
            // has at most one project. For example, the solution node selected with two projects
            // gives false, while no solution at all gives true because a solution and project are
            // created on demand.
            e.CanExecute = !controller.UIController.DebugMode && (SelectedObjectIsNotNullOrSolution() || !SolutionHasManyProjects());
        }

        public async void ExecuteNewFolder(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
            {
                await ExecuteNewProjectIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteNewFolder);
            }
        }

        public async void ExecuteNewProcess(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
            {
                await ExecuteNewProjectIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteNewProcess);
            }
        }

        public async void ExecuteNewService(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must describe the service type to add; a null parameter throws before
            // any progress window opens.
            if (e.Parameter == null)
            {
                throw new Exception("No service type specified.");
            }

            var serviceDescriptor = e.Parameter as ItemDescriptor;

            using (var progressWindow = new ProgressWindow())
            {
                // The descriptor is captured in a lambda because ExecuteNewProjectIfNoneExists
                // accepts only a parameterless action.
                await ExecuteNewProjectIfNoneExists(progressWindow.Progress, progressWindow.Token, () => ExecuteNewService(serviceDescriptor));
            }
        }

        public async void ExecuteNewCustomType(object sender, ExecutedRoutedEventArgs e)
        {
            using (var progressWindow = new ProgressWindow())
            {
                await ExecuteNewProjectIfNoneExists(progressWindow.Progress, progressWindow.Token, ExecuteNewCustomType);
            }
        }

        public void ExecuteImportCustomType(object sender, ExecutedRoutedEventArgs e)
        {
            string displayName;
            string type;
            // Returns without importing when the import dialog yields no result.
            if (!CustomTypeImport.Display(out displayName, out type))
                return;

            CustomType[] customTypes = null;
            // The import goes into the current folder, else the current project; with neither,
            // nothing is imported and no event is raised.
            if (controller.UIController.CurrentFolder != null)
                customTypes = controller.UIController.CurrentFolder.ImportCustomType(displayName, type);
            else if (controller.UIController.CurrentProject != null)
                customTypes = controller.UIController.CurrentProject.ImportCustomType(displayName, type);

            // When several types are imported, only the first is selected and announced, and a
            // single analytics event is logged.
            if (customTypes != null && customTypes.Any())
            {
                OnItemAdded(customTypes[0]);
                DesignerAnalyticsSolutions.CustomTypeImported(DesignerAnalyticsClient.Log);
            }
        }

        public void CanExecuteHasCurrentSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = controller.UIController.CurrentSolution != null;
        }

        public void ExecuteHasCurrentSolution(object sender, ExecutedRoutedEventArgs e)
        {
        }

        public void CanExecuteHasCurrentProject(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = controller.UIController.CurrentProject != null;
        }

        public void ExecuteHasCurrentProject(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void OnItemAdded(UIItem item)
        {
            // The item is selected before subscribers are notified, so they see it already
            // selected.
            item.IsSelected = true;

            if (ItemAdded != null)
                ItemAdded(this, new ItemAddedEventArgs(item));
        }

        /// <summary>
        /// Used when a project is requested with no solution loaded; it forwards the caller's
        /// default-process choice instead of always passing true.
        /// </summary>
        private async Task ExecuteNewSolution(IProgress<string> progress, CancellationToken token, bool createDefaultProcess)
        {
            if (await controller.UIController.StartNewSolutionAsync(progress, token, createDefaultProcess))
            {
                DesignerAnalyticsSolutions.SolutionCreated(DesignerAnalyticsClient.Log);
            }
        }

        private async Task ExecuteNewProject(IProgress<string> progress, CancellationToken token, bool createDefaultProcess)
        {
            // With no solution loaded, a whole new solution is created instead of a project, and
            // nothing is raised through ItemAdded here; otherwise the new project is added to the
            // current solution and selected.
            if (!controller.UIController.IsSolutionLoaded)
                await ExecuteNewSolution(progress, token, createDefaultProcess);
            else
            {
                OnItemAdded(controller.UIController.CurrentSolution.AddProject(createDefaultProcess));
                DesignerAnalyticsSolutions.ProjectCreated(DesignerAnalyticsClient.Log);
            }
        }

        /// <summary>
        /// Ensures at least one project exists before the action runs. The project is created
        /// without a default process because the action adds the requested item itself. The action
        /// is skipped if project creation did not succeed.
        /// </summary>
        private async Task ExecuteNewProjectIfNoneExists(IProgress<string> progress, CancellationToken token, Action action)
        {
            // Covers both having no current solution and having a solution with zero projects.
            if ((controller.UIController.CurrentSolution == null) || !controller.UIController.CurrentSolution.Projects.Any())
            {
                await ExecuteNewProject(progress, token, false);

                if ((controller.UIController.CurrentSolution == null) || !controller.UIController.CurrentSolution.Projects.Any())
                {
                    return;
                }
            }

            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Placement order is the current folder, then the current project, then the solution's
        /// first project; the last branch relies on ExecuteNewProjectIfNoneExists having ensured
        /// that a project exists.
        /// </summary>
        private void ExecuteNewProcess()
        {
            Lanmeno.IxnoTo.API.Model.Process process;

            if (controller.UIController.CurrentFolder != null)
                process = controller.UIController.CurrentFolder.AddProcess();
            else if (controller.UIController.CurrentProject != null)
                process = controller.UIController.CurrentProject.AddProcess();
            else
                process = controller.UIController.CurrentSolution.Projects.First().AddProcess();

            OnItemAdded(process);
            // The parent is expanded here, whereas ExecuteNewService expands the new service
            // itself.
            process.Parent.IsExpanded = true;

            DesignerAnalyticsSolutions.ProcessCreated(DesignerAnalyticsClient.Log);
        }

        /// <summary>
        /// Uses the same placement order as ExecuteNewProcess and expands the new type's parent.
        /// </summary>
        private void ExecuteNewCustomType()
        {
            CustomType customType;

            if (controller.UIController.CurrentFolder != null)
                customType = controller.UIController.CurrentFolder.AddCustomType();
            else if (controller.UIController.CurrentProject != null)
                customType = controller.UIController.CurrentProject.AddCustomType();
            else
                customType = controller.UIController.CurrentSolution.Projects.First().AddCustomType();

            OnItemAdded(customType);
            customType.Parent.IsExpanded = true;

            DesignerAnalyticsSolutions.CustomTypeCreated(DesignerAnalyticsClient.Log);
        }

        /// <summary>
        /// Uses the same placement order; a folder nested in the current folder is added to that
        /// folder, not to the project.
        /// </summary>
        private void ExecuteNewFolder()
        {
            Folder folder;

            if (controller.UIController.CurrentFolder != null)
                folder = controller.UIController.CurrentFolder.AddFolder();
            else if (controller.UIController.CurrentProject != null)
                folder = controller.UIController.CurrentProject.AddFolder();
            else
                folder = controller.UIController.CurrentSolution.Projects.First().AddFolder();

            OnItemAdded(folder);
            folder.Parent.IsExpanded = true;

            DesignerAnalyticsSolutions.FolderCreated(DesignerAnalyticsClient.Log);
        }

        /// <summary>
        /// Uses the same placement as the other item methods, but the descriptor chooses the kind
        /// of service, and its full type name goes into the analytics record.
        /// </summary>
        private void ExecuteNewService(ItemDescriptor serviceDescriptor)
        {
            Service service;

            if (controller.UIController.CurrentFolder != null)
                service = controller.UIController.CurrentFolder.AddService(serviceDescriptor);
            else if (controller.UIController.CurrentProject != null)
                service = controller.UIController.CurrentProject.AddService(serviceDescriptor);
            else
                service = controller.UIController.CurrentSolution.Projects.First().AddService(serviceDescriptor);

            OnItemAdded(service);
            service.IsExpanded = true;

            DesignerAnalyticsSolutions.ServiceCreated(DesignerAnalyticsClient.Log, serviceDescriptor.FullTypeName);
        }

        private bool SolutionHasManyProjects()
        {
            // A missing solution counts as zero projects, so it never counts as having many.
            return (controller.UIController.CurrentSolution?.Projects.Count ?? 0) > 1;
        }

        private bool SelectedObjectIsNotNullOrSolution()
        {
            // False when nothing is selected or when the selection is the solution node itself.
            return controller.UIController.CurrentObject != null &&  !(controller.UIController.CurrentObject is Solution);
        }


    }
}
