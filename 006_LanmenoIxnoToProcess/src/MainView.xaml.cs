/*
 * Hosts the main IDE window: it creates the controller that all menus and handlers go through,
 * wires debugger events to open process designers, and manages document tabs in the AvalonDock
 * layout. Docking setup and the startup sequence wait for the dock manager's Loaded event. Startup
 * then checks the license, may open a solution passed in application properties, refreshes
 * packages and checks for updates. Closing asks about debugging and the open solution before the
 * layout is saved. A custom title area handles dragging, double-click maximize and restoring a
 * maximized window under the cursor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AvalonDock.Layout;
using Lanmeno.Beltaro.Common.SDK;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.IxnoTo.API.Debug.DebugHost;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Controls.PopupControl;
using Lanmeno.IxnoTo.Process.Helpers;
using Lanmeno.IxnoTo.Process.ViewModels;
using Lanmeno.IxnoTo.Process.Windows.AboutWindow;
using Lanmeno.IxnoTo.Process.Windows.FeedbackWindow;
using Lanmeno.IxnoTo.Process.Windows.LicenseWindow;
using Lanmeno.IxnoTo.Process.Windows.LicenseWindow.Add;
using Lanmeno.IxnoTo.Process.Windows.ProgressWindow;
using Lanmeno.IxnoTo.Process.Windows.SettingsWindow;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.IxnoTo.API.Debug.Debugger;
using Lanmeno.IxnoTo.API.Analytics;
using System.Windows.Controls;
using Lanmeno.IxnoTo.API.UserFeedback;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.API;
using Lanmeno.Beltaro.Plugin.UI.Windows;
using DebugPackageSettings = Lanmeno.Beltaro.Packages.API.DebugPackageSettings;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : CustomWindow
    {
        /// <summary>
        /// Created in InitializeController and used by every handler and document lookup, so it
        /// must exist before the view model and recent-files menu are built.
        /// </summary>
        private MainViewController controller;
        /// <summary>
        /// Last debugger state from the attach and stop events; set to null when a compile finishes
        /// or an attach fails.
        /// </summary>
        private DebuggerInfo debuggerInfo;
        private readonly MainViewModel viewModel;

        public MainView(DebugPackageSettings debugPackage, IApplicationContext context)
        {
            InitializeComponent();
            IconManager.Initialize();
            // The controller is created before InitializeGUIElements, because UpdateRecentFiles
            // reads controller.MRUItems, and before MainViewModel, which receives it.
            InitializeController(debugPackage, context);
            InitializeGUIElements();
            this.viewModel = new MainViewModel(controller);
            DataContext = viewModel;
            SourceInitialized += win_SourceInitialized;
            controller.UIController.SolutionOpened += UIController_SolutionOpened;

            // Docking setup and startup run once, from DockManager_Loaded.
            DockManager.Loaded += DockManager_Loaded;
            // Selection in the solution explorer is cleared only when the last document closes;
            // closing any other tab leaves it as is.
            DockManager.DocumentClosed += (sender, args) =>
            {
                if (!this.HasOpenDocuments)
                {
                    controller.SolutionEditorForm.SolutionControl.ClearAllSelectedNodes();
                }
            };

            AddPluginsAnimation.Initialise(controller);
        }

        private bool HasOpenDocuments => GetDocumentWindows<LayoutContent>().Any();

        /// <summary>
        /// Only content whose parent is a document pane or floating document window counts, so
        /// content docked elsewhere in the layout is left out.
        /// </summary>
        internal IEnumerable<content> GetDocumentWindows<content>() where content : LayoutContent =>
            DockManager.Layout.Descendents().OfType<content>().Where(d => d.Parent is LayoutDocumentPane || d.Parent is LayoutDocumentFloatingWindow);

        private void win_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point where the window handle exists, so the message
            // hook is added here.
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            source.AddHook(new WindowSizeCorrector(Window.GetWindow(this)).WindowProc);
        }

        private void DockManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps a later Loaded event from loading the layout and running startup
            // again.
            DockManager.Loaded -= DockManager_Loaded;

            SetupDocking();
            GetWelcomePageAndSetIfNotExists();

            // ApplicationIdle priority makes startup wait until the dispatcher has finished
            // higher-priority work such as layout and rendering.
            Application.Current.Dispatcher.InvokeAsync(() => ExecuteStartupSequence(), DispatcherPriority.ApplicationIdle);
        }

        private void SetupDocking()
        {
            // The layout is loaded first, then the search and find-references panes are hidden.
            controller.Docker.LoadLayout();
            controller.SearchEditorForm.Hide();
            controller.FindReferencesEditorForm.Hide();
        }

        private async Task ExecuteStartupSequence()
        {
            // With no current license, the add-license dialog is shown; if it returns false, the
            // window closes and no other startup step runs.
            if (controller.Context.LicenseManager.CurrentLicense == null && !AddLicenseWindow.Display(new AddLicenseViewModel(controller.Context.LicenseManager)))
            {
                Close();
                return;
            }

            // A path stored under "ApplicationFilePath" is opened at startup; the "as string" cast
            // yields null if the property holds some other type.
            if (Application.Current.Properties.Contains("ApplicationFilePath"))
            {
                try
                {
                    // The progress window is disposed when loading ends, whether it succeeds,
                    // fails or is cancelled.
                    using (var progressWindow = new ProgressWindow())
                    {
                        await controller.UIController.LoadAndOpenSolutionAsync(Application.Current.Properties["ApplicationFilePath"] as string, progressWindow.Progress, progressWindow.Token);
                    }

                    // Reached only after a successful load; a cancelled load skips it.
                    // CloseDockContent does nothing if the page is already gone.
                    CloseDockContent("Welcome Page");
                }
                catch (OperationCanceledException)
                { }
            }

            // The package refresh is started, then the update check is awaited; each wrapper logs
            // exceptions instead of passing them on.
            Focus();
            StartRefreshServerPackages();
            await CheckForApplicationUpdatesAsync();
        }

        private void StartRefreshServerPackages()
        {
            try
            {
                controller.StartRefreshServerPackages();
            }
            catch (Exception e)
            {
                LogManager.Instance.GetCurrentClassLogger().Log(e);
            }
        }

        private async Task CheckForApplicationUpdatesAsync()
        {
            try
            {
                await controller.CheckForApplicationUpdatesAsync();
            }
            catch (Exception e)
            {
                LogManager.Instance.GetCurrentClassLogger().Log(e);
            }
        }

        /// <summary>
        /// Holds the final value of e.Cancel from Window_Closing, so code outside the window can
        /// tell whether a close was refused.
        /// </summary>
        public bool CloseCancelled { get; set; }

        /// <summary>
        /// Answering No to the debugging prompt cancels before anything else runs. Otherwise debug
        /// mode ends, debugger panes close, and CloseSolution may still cancel through its out
        /// flag. With no solution loaded, e.Cancel keeps its incoming value.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (controller.UIController.IsSolutionLoaded)
            {
                if (controller.DebugMode)
                {
                    if (MessageBox.Show(this, "Are you sure you want to stop debugging the current process?", "Stop debugging", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }

                    controller.DebugController.ExitDebugMode();
                    // Runs before SaveLayout below, so the saved layout is taken after the
                    // debugger has been closed.
                    controller.Docker.CloseDebuggerForLayoutSave();
                }

                controller.UIController.CloseSolution(out var cancelled);

                e.Cancel = cancelled;
            }

            // Layout and layout configuration are saved only when the close goes ahead.
            if (!e.Cancel)
            {
                CloseAllDesignerWindows();
                controller.Docker.SaveLayout();
                controller.LayoutConfiguration.Persist();
            }

            CloseCancelled = e.Cancel;
        }

        private async void fileRecentFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the file path set in UpdateRecentFiles.
            await OpenFileAsync((sender as MenuItem).Tag.ToString());
        }

        private void FileConfigurationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow.Display(controller.Context.Settings);
        }

        private void fileExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void windowMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Whether Close All is enabled is worked out each time the submenu opens.
            windowCloseAllMenuItem.IsEnabled = this.HasOpenDocuments;
        }

        private void windowCloseAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CloseAllDesignerWindows();
        }

        private void windowResetLayoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CloseAllDesignerWindows();
            // Documents close first, then the dock panel contents are reloaded.
            controller.Docker.ReloadDockPanelContents();
        }

        private void CommunitySiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            WebHelper.DisplayHelp(WebResources.BaseCommunityURL);
        }

        private void LicenseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            LicenseWindow.Display(controller.Context.LicenseManager);
        }

        private void HelpAboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow(controller.Context) { Owner = this };
            aboutWindow.ShowDialog();
        }

        private void InitializeGUIElements()
        {
            UpdateRecentFiles();
        }

        private void InitializeController(DebugPackageSettings debugPackage, IApplicationContext context)
        {
            controller = new MainViewController(this, debugPackage, context);
            controller.DebugController.DebugModeEntered += debugger_DebugModeEntered;
            controller.DebugController.CompileFinished += debugger_CompileFinished;
            controller.DebugController.DebuggerAttached += debugger_DebuggerAttached;
            controller.DebugController.DebuggerAttachFailed += Debugger_DebuggerAttachFailed;
            controller.DebugController.DebuggerStopped += debugger_DebuggerStopped;
            controller.DebugController.DebuggerInfoUpdate += debugger_DebuggerInfoUpdate;
        }

        private void debugger_DebugModeEntered(ProcessBase processToDebug)
        {
            // A null process opens no designer.
            if (processToDebug != null)
            {
                OpenDesignerForDebug(processToDebug, new DebuggerInfo());
            }
        }

        private void debugger_CompileFinished(bool compiled, ProcessBase process, string compileErrors)
        {
            // Stored info is cleared whether or not the compile succeeded.
            debuggerInfo = null;
        }

        private void debugger_DebuggerAttached(DebuggerInfo debuggerInfo, ProcessBase process)
        {
            this.debuggerInfo = debuggerInfo;
            // Makes WPF query every command's CanExecute again, so commands that depend on the
            // debugger state update.
            CommandManager.InvalidateRequerySuggested();
        }

        private void Debugger_DebuggerAttachFailed(string attachErrors)
        {
            debuggerInfo = null;
            CommandManager.InvalidateRequerySuggested();
        }

        private void debugger_DebuggerInfoUpdate(DebuggerInfo debuggerInfo)
        {
            OpenDebuggedProcess(debuggerInfo);
        }

        private void debugger_DebuggerStopped(DebuggerInfo debuggerInfo)
        {
            this.debuggerInfo = debuggerInfo;
            CommandManager.InvalidateRequerySuggested();
            OpenDebuggedProcess(debuggerInfo);
        }

        private void OpenDebuggedProcess(DebuggerInfo debuggerInfo)
        {
            // Only these five stop reasons open a designer; any other reason returns here.
            if (debuggerInfo.StopReason != StopReason.ProcessEnded &&
                debuggerInfo.StopReason != StopReason.Exception &&
                debuggerInfo.StopReason != StopReason.Fault &&
                debuggerInfo.StopReason != StopReason.Connection &&
                debuggerInfo.StopReason != StopReason.Breakpoint)
                return;

            var currentItem = GetCurrentItem(debuggerInfo);
            // A Function maps to its owning process. Any other item is cast to ProcessBase, and
            // when that yields null no designer opens.
            var currentProcess = currentItem is Function ? (currentItem as Function).GetProcess() : currentItem as ProcessBase;
            if (currentProcess != null)
            {
                OpenDesignerForDebug(currentProcess, debuggerInfo);
            }
        }

        private UIItem GetCurrentItem(DebuggerInfo debuggerInfo)
        {
            // Fault uses the step-over function end location, Connection uses the main process id,
            // and every other reason uses the current location.
            if (debuggerInfo.StopReason == StopReason.Fault)
                return controller.UIController.Get(debuggerInfo.StepOverFunctionEndLocation);
            else if (debuggerInfo.StopReason == StopReason.Connection)
                return controller.UIController.Get(debuggerInfo.MainProcessId);
            else
                return controller.UIController.Get(debuggerInfo.CurrentLocation);
        }

        public void UpdateRecentFiles()
        {
            // The menu is rebuilt from scratch on each call and is disabled when the list of
            // recent items is empty.
            fileRecentFilesMenuItem.Items.Clear();

            foreach (var recentItem in controller.MRUItems)
            {
                MenuItem item = new MenuItem { Header = recentItem.Path, Tag = recentItem.Path };
                item.Click += fileRecentFileMenuItem_Click;
                fileRecentFilesMenuItem.Items.Add(item);
            }

            fileRecentFilesMenuItem.IsEnabled = fileRecentFilesMenuItem.Items.Count > 0;
        }

        public void SetIsItemInSolutionExplorerSelectedToTabs(bool isItemInSolutionExplorerSelected)
        {
            foreach (var document in GetDocumentWindows<ADocumentContent>())
                document.IsItemInSolutionExplorerSelected = isItemInSolutionExplorerSelected;
        }

        public void SetThisProcessIsSelectedInSolutionExplorer(string processTitle)
        {
            // Only documents whose Title equals processTitle are flagged true; all others are set
            // to false.
            foreach (var document in GetDocumentWindows<ProcessControlDockContent>())
                document.ThisProcessIsSelectedInSolutionExplorer = document.Title == processTitle;
        }

        public void SetThisProcessIsSelectedInSolutionExplorer(bool value)
        {
            foreach (var document in GetDocumentWindows<ProcessControlDockContent>())
                document.ThisProcessIsSelectedInSolutionExplorer = value;
        }

        public ADocumentContent GetProcessDesignerAndSetIfNotExists(ProcessBase process)
        {
            bool newDesigner = false;
            // An existing designer is found by matching its tag against the process and is reused.
            ADocumentContent doc = GetItemDesigner(process);

            if (doc == null)
            {
                doc = new ProcessControlDockContent(controller, process);
                newDesigner = true;
            }

            doc.Show();

            // A new designer opened while in debug mode is configured with no debugger info.
            if (newDesigner && controller.DebugMode)
                (doc as ProcessControlDockContent)?.ProcessControl.ConfigureForDebugMode(null);

            return doc;
        }

        internal ADocumentContent GetSettingsDesignerAndSetIfNotExists()
        {
            // Settings and Welcome pages are found by a string tag and reused if present.
            var doc = GetDockContent("Settings Page") ?? new SettingsControlDockContent(controller);
            doc.Show();
            return doc;
        }

        internal ADocumentContent GetWelcomePageAndSetIfNotExists()
        {
            var doc = GetDockContent("Welcome Page") ?? new WelcomePageControlDockContent(controller);
            doc.Show();
            return doc;
        }

        internal ADocumentContent GetItemDesigner(UIItem item)
        {
            return GetDockContent(item);
        }

        internal ADocumentContent GetDockContent(object contentTagValue)
        {
            // Matches in three ways: Tag and value compared with == on object, which tests for the
            // same reference; two UIItems with equal Id; or a UIItem tag whose Id equals a string
            // value. The first match in layout order wins, and null means none matched.
            return this.GetDocumentWindows<ADocumentContent>().FirstOrDefault(doc =>
                (doc.Tag != null && doc.Tag == contentTagValue) ||
                (doc.Tag is UIItem && contentTagValue is UIItem && (doc.Tag as UIItem).Id == (contentTagValue as UIItem).Id) ||
                (doc.Tag is UIItem && contentTagValue is string && (doc.Tag as UIItem).Id == (contentTagValue as string)));
        }

        internal void CloseDockContent(object contentTagValue)
        {
            // Does nothing when no document matches.
            GetDockContent(contentTagValue)?.Close();
        }

        private async Task OpenFileAsync(string filepath)
        {
            try
            {
                using (var progressWindow = new ProgressWindow())
                {
                    await controller.UIController.LoadAndOpenSolutionAsync(filepath, progressWindow.Progress, progressWindow.Token);
                }
            }
            catch (OperationCanceledException)
            { }
        }

        public void CloseAllDesignerWindows()
        {
            // ToArray takes a snapshot because each Close changes the layout while it is being
            // enumerated.
            foreach (var designerWindow in GetDocumentWindows<LayoutContent>().ToArray())
                designerWindow.Close();
        }

        private void OpenDesignerForDebug(ProcessBase processToDebug, DebuggerInfo debuggerInfo)
        {
            ADocumentContent doc;

            // Existence is checked before the call below because that call creates the document if
            // it is missing.
            doc = GetItemDesigner(processToDebug);
            bool isNewDocument = doc == null;
            doc = GetProcessDesignerAndSetIfNotExists(processToDebug);

            // Only a new document is configured with this debuggerInfo. If debug mode is already
            // on, the new document was first configured with null inside
            // GetProcessDesignerAndSetIfNotExists and is configured again here. An existing
            // document is left unchanged.
            if (isNewDocument)
                ((doc as ProcessControlDockContent).ProcessControl).ConfigureForDebugMode(debuggerInfo);
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            ((PopupControl)sender).UpdateLayout();
        }

        private void UIController_SolutionOpened(string path)
        {
            // Closes the welcome page for any solution that opens.
            CloseDockContent("Welcome Page");
        }

        /// <summary>
        /// Set by a single left press in the drag area and cleared by mouse up, mouse leave or the
        /// next mouse move. It lets the first move restore a maximized window.
        /// </summary>
        private bool restoreOnMove;

        private void WindowDrag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // While the license popup is open, presses in the drag area are swallowed and start no
            // drag.
            if (licensePopupOpen)
            {
                e.Handled = true;
                return;
            }

            // A left double-click toggles maximize; a single left press starts a drag.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                SwitchState();
            else if (e.ChangedButton == MouseButton.Left)
            {
                restoreOnMove = true;
                DragMove();
            }
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            restoreOnMove = false;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            restoreOnMove = false;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (restoreOnMove)
            {
                // Cleared first so that only the first move after the press restores the window.
                restoreOnMove = false;

                if (e.LeftButton != MouseButtonState.Pressed)
                    return;

                // The restored window is centred horizontally on the cursor and placed at the top
                // of the screen. For example, cursor at x=1000 with a restore width of 800 gives
                // Left = 1000 − 400 = 600.
                var x = PointToScreen(Mouse.GetPosition(this)).X;
                var width = RestoreBounds.Width;
                var newX = x - (width / 2);

                WindowState = WindowState.Normal;
                Left = newX;
                Top = 0;
                DragMove();
            }
        }

        private void SwitchState()
        {
            // A minimized window is left unchanged.
            switch (WindowState)
            {
                case WindowState.Normal:
                    WindowState = WindowState.Maximized;
                    break;
                case WindowState.Maximized:
                    WindowState = WindowState.Normal;
                    break;
            }
        }

        private void searchSolutionTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return with non-empty text runs the search, then shows and activates the search
            // pane; empty text does nothing.
            if (e.Key == Key.Return)
            {
                var query = ((TextBox)sender).Text;
                if (!string.IsNullOrEmpty(query))
                {
                    controller.UIController.SearchSolution(query);
                    controller.SearchEditorFormVisible = true;
                    controller.SearchEditorForm.IsActive = true;
                }

            }
        }
        private void licenseUserButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The popup is sized to the width of the toggle button that opened it.
            licenseInfoPopup.Width = (sender as System.Windows.Controls.Primitives.ToggleButton).ActualWidth;
            licenseInfoPopup.IsOpen = true;
        }

        bool licensePopupOpen = false;
        /// <summary>
        /// Closing the popup clears the flag, so window dragging works again, and unchecks the
        /// toggle button.
        /// </summary>
        private void licenseInfoPopup_Closed(object sender, System.EventArgs e)
        {
            licensePopupOpen = false;
            licenseUserButton.IsChecked = false;
        }

        private void licenseInfoPopup_Opened(object sender, System.EventArgs e)
        {
            licensePopupOpen = true;
        }

        private void ClearSearchClick(object sender, RoutedEventArgs e)
        {
            if(this.viewModel == null)
            {
                return;
            }

            // Clearing SearchText goes through the view model, not the TextBox directly.
            this.viewModel.SearchText = string.Empty;
        }

        private void FeedbackButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The license id is null when no license is loaded.
            var licenseId = controller.Context.LicenseManager.CurrentLicense?.Id;
            IDesignerAnalytics designerAnalytics = DesignerAnalyticsClient.Log;
            HttpFeedbackClient httpFeedbackClient = new HttpFeedbackClient(WebResources.FeedbackUrl);
            FeedbackWindow feedbackWindow = new FeedbackWindow(licenseId, designerAnalytics, httpFeedbackClient) { Owner = this };
            feedbackWindow.ShowDialog();
        }
    }
}
