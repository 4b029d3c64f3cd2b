using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lanmeno.IxnoTo.UI.Commands;
using Lanmeno.IxnoTo.UI.Controls.PopupInnerControl.ViewModel;
using Lanmeno.IxnoTo.UI.Helpers;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The main window's view model: the top bar's texts, the feedback popup, and the bindings
    /// that connect the designer's commands to their handlers.
    /// </summary>
    internal sealed class MainViewModel : INotifyPropertyChanged
    {
        private readonly MainViewController controller;
        private string portalUserButtonText;
        private string searchText;
        private PopupInnerControlViewModel popupViewModel;

        public MainViewModel(MainViewController controller)
        {
            this.controller = controller;

            controller.UpdateAvailable += updateInfo => PopupViewModel = new UpdateNotificationViewModel(controller, updateInfo);
            controller.DeploymentStatusChanged += (sender, e) =>
            {
                PopupViewModel = new ServerStatusFeedbackControlViewModel { ServerName = e.ServerConfig.Name, TextBeforeUri = e.Message };

                if (!e.InProgress && e.DeploySuccess && e.OpenServer)
                    WebHelper.DisplayHelp(e.ServerConfig.Address);
            };

            BindCommands();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while the solution is being saved; the window cannot close meanwhile.
        /// </summary>
        public bool Saving { get; private set; }

        public string PortalUserButtonText
        {
            get => portalUserButtonText;
            set { portalUserButtonText = value; OnPropertyChanged(); }
        }

        public string SearchText
        {
            get => searchText;
            set { searchText = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// What the feedback popup shows; null while there is nothing to show.
        /// </summary>
        public PopupInnerControlViewModel PopupViewModel
        {
            get => popupViewModel;
            private set { popupViewModel = value; OnPropertyChanged(); }
        }

        private void BindCommands()
        {
            var solution = controller.SolutionCommands;
            Bind(SolutionCommands.NewSolution, solution.ExecuteNewSolution, solution.CanExecuteNewSolution);
            Bind(SolutionCommands.NewFolder, solution.ExecuteNewFolder, solution.CanExecuteNewEntityOnItemContainer);
            Bind(SolutionCommands.NewProcess, solution.ExecuteNewProcess, solution.CanExecuteNewEntityOnItemContainer);
            Bind(SolutionCommands.NewService, solution.ExecuteNewService, solution.CanExecuteNewEntity);
            Bind(SolutionCommands.NewCustomType, solution.ExecuteNewCustomType, solution.CanExecuteNewEntity);
            Bind(SolutionCommands.ImportCustomType, solution.ExecuteImportCustomType, solution.CanExecuteNewEntity);
            Bind(SolutionCommands.AddTestProject, solution.ExecuteAddTestProject, solution.CanExecuteAddTestProject);

            var ui = controller.UICommands;
            Bind(BeltaroUICommands.Settings, ui.ExecuteSettings, null);
            Bind(BeltaroUICommands.Packages, ui.ExecutePackages, ui.CanExecutePackages);
            Bind(BeltaroUICommands.UpdatePackages, ui.ExecuteUpdatePackages, ui.CanExecuteUpdatePackages);
            Bind(BeltaroUICommands.Deploy, ui.ExecuteDeploy, ui.CanExecuteDeploy);
            Bind(BeltaroUICommands.Export, ui.ExecuteExport, ui.CanExecuteExport);
            Bind(BeltaroUICommands.EnterDebugMode, ui.ExecuteEnterDebugMode, ui.CanExecuteEnterDebugMode);
            Bind(BeltaroUICommands.EnterDebugModeForSolution, ui.ExecuteEnterDebugModeForSolution, ui.CanExecuteEnterDebugModeForSolution);
            Bind(BeltaroUICommands.ExitDebugMode, ui.ExecuteExitDebugMode, ui.CanExecuteExitDebugMode);
            Bind(BeltaroUICommands.CloseEditorTab, ui.ExecuteCloseEditorTab, ui.CanExecuteCloseEditorTab);
            Bind(BeltaroUICommands.FindReferences, ui.ExecuteFindReferences, ui.CanExecuteFindReferences);
            Bind(BeltaroUICommands.ShowOutput, ui.ExecuteShowOutput, ui.CanExecuteShowOutput);
            Bind(BeltaroUICommands.RunTests, ui.ExecuteRunTests, ui.CanExecuteRunTests);

            var solutionDebug = controller.SolutionDebugCommands;
            Bind(SolutionDebugCommands.StartService, solutionDebug.ExecuteStartService, solutionDebug.CanExecuteStartService);
            Bind(SolutionDebugCommands.StopService, solutionDebug.ExecuteStopService, solutionDebug.CanExecuteStopService);
            Bind(SolutionDebugCommands.StartThread, solutionDebug.ExecuteStartThread, solutionDebug.CanExecuteStartThread);
            Bind(SolutionDebugCommands.ResumeActiveThread, solutionDebug.ExecuteResumeActiveThread, solutionDebug.CanExecuteResumeActiveThread);
            Bind(SolutionDebugCommands.PauseActiveThread, solutionDebug.ExecutePauseActiveThread, solutionDebug.CanExecutePauseActiveThread);
            Bind(SolutionDebugCommands.StopActiveThread, solutionDebug.ExecuteStopActiveThread, solutionDebug.CanExecuteStopActiveThread);
            Bind(SolutionDebugCommands.StepOver, solutionDebug.ExecuteStepOver, solutionDebug.CanExecuteStepOver);
            Bind(SolutionDebugCommands.StepInto, solutionDebug.ExecuteStepInto, solutionDebug.CanExecuteStepInto);

            var componentDebug = controller.ComponentDebugCommands;
            Bind(ComponentDebugCommands.Start, componentDebug.ExecuteStart, componentDebug.CanExecuteStart);
            Bind(ComponentDebugCommands.Pause, componentDebug.ExecutePause, componentDebug.CanExecutePause);
            Bind(ComponentDebugCommands.Stop, componentDebug.ExecuteStop, componentDebug.CanExecuteStop);
            Bind(ComponentDebugCommands.Resume, componentDebug.ExecuteResume, componentDebug.CanExecuteResume);
            Bind(ComponentDebugCommands.StepOver, componentDebug.ExecuteStepOver, componentDebug.CanExecuteStepOver);
            Bind(ComponentDebugCommands.StepInto, componentDebug.ExecuteStepInto, componentDebug.CanExecuteStepInto);

            // Save, undo and redo go straight to the UI controller.
            Bind(ApplicationCommands.Save, (sender, e) => Save(() => controller.UIController.SaveSolution()), CanExecuteOnSolution);
            Bind(ApplicationCommands.SaveAs, (sender, e) => Save(() => controller.UIController.SaveSolutionAs()), CanExecuteOnSolution);
            Bind(ApplicationCommands.Undo, (sender, e) => controller.UIController.Undo(), (sender, e) => e.CanExecute = !controller.IsDebugging && controller.UIController.CanUndo);
            Bind(ApplicationCommands.Redo, (sender, e) => controller.UIController.Redo(), (sender, e) => e.CanExecute = !controller.IsDebugging && controller.UIController.CanRedo);
        }

        private void CanExecuteOnSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !controller.IsDebugging && controller.UIController.IsSolutionLoaded;
        }

        private void Save(System.Func<bool> save)
        {
            Saving = true;
            try
            {
                save();
            }
            finally
            {
                Saving = false;
            }
        }

        private void Bind(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            controller.MainView.CommandBindings.Add(canExecute == null ? new CommandBinding(command, executed) : new CommandBinding(command, executed, canExecute));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
