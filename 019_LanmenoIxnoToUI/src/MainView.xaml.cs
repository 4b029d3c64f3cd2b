using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using AvalonDock.Layout;
using Lanmeno.Beltaro.Common.Sdk;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.UI.Controls.PopupControl;
using Lanmeno.IxnoTo.UI.Controls.ProcessControl;
using Lanmeno.IxnoTo.UI.Controls.ThreadSelectionDropdown;
using Lanmeno.IxnoTo.UI.Debug;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.IxnoTo.UI.Portal;
using Lanmeno.IxnoTo.UI.Portal.Logout;
using Lanmeno.IxnoTo.UI.Windows.AboutWindow;
using Lanmeno.IxnoTo.UI.Windows.LicenseWindow;
using Lanmeno.IxnoTo.UI.Windows.LicenseWindow.Add;
using Lanmeno.IxnoTo.UI.Windows.ProgressWindow;
using Lanmeno.IxnoTo.UI.Windows.SettingsWindow;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Sdk.UI.Windows;

namespace Lanmeno.IxnoTo.UI;

internal partial class MainView : CustomWindow
{
    #region Fields

    private readonly MainViewModel viewModel;
    private MainViewController controller;
    private bool restoreOnMove;

    #endregion

    #region Application entry point

    public MainView(Packages.Api.DebugPluginPackage debugPluginPackage, IApplicationContext context, Configuration.ConfigurationManager configurationManager)
    {
        InitializeComponent();

        IconManager.Initialize();

        InitializeController(debugPluginPackage, context, configurationManager);

        // The controller has to exist before the view model, because the view model is built from
        // it.
        viewModel = new(controller);

        DataContext = viewModel;

        ThreadSelectionDropdown.SetMainViewController(controller);

        SourceInitialized += win_SourceInitialized;

        controller.UIController.SolutionOpened += UIController_SolutionOpened;

        DockManager.Loaded += DockManager_Loaded;

        // When the last document closes, the solution tree selection is cleared so that no node
        // stays highlighted for a designer that is gone.
        DockManager.DocumentClosed += (sender, args) =>
        {
            // clear all selected nodes if there are no documents/designers open
            if (!HasOpenDocuments)
                controller.SolutionDockContent.SolutionControl.ClearAllSelectedNodes();
        };

        AddPluginsAnimation.Initialise(controller);
    }
    #endregion

    #region Window event handlers

    private void win_SourceInitialized(object sender, EventArgs e)
    {
        // Setup the window resizing logic based on the handle
        HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle).AddHook(new WindowSizeCorrector(GetWindow(this)).WindowProc);
    }

    private void DockManager_Loaded(object sender, RoutedEventArgs e)
    {
        // The handler unsubscribes first because Loaded can fire again when the control is
        // re-added to the tree, and the layout must only be set up once.
        DockManager.Loaded -= DockManager_Loaded;
        // The layout is loaded before the welcome page is added, so a saved layout cannot replace
        // the welcome page.
        SetupDocking();
        GetWelcomePageAndSetIfNotExists();
        // The startup sequence waits for ApplicationIdle so the window and docking layout finish
        // rendering before the portal and licence dialogs can block.
        _ = Application.Current.Dispatcher.InvokeAsync(() => ExecuteStartupSequence(), DispatcherPriority.ApplicationIdle);
    }

    private void SetupDocking()
    {
        // Load the UI Settings for the docking layout
        controller.DockingLayout.LoadLayout();
        // Close Search if it is open
        controller.SearchDockContent.Hide();
        // Close Find References if it is open
        controller.FindReferencesDockContent.Hide();
    }

    private async Task ExecuteStartupSequence()
    {
        // The portal manager must exist before the licence dialog runs, because that dialog reads
        // PortalManager.LicenseUrl.
        await InitializePortalManager();

        // Check for a valid license
        if (controller.Context.LicenseManager.CurrentLicense == null && !AddLicenseWindow.Display(new AddLicenseViewModel(controller.Context.LicenseManager, controller, PortalManager.LicenseUrl)))
        {
            // Without a licence, or if the user declines to add one, the window closes and nothing
            // later in the startup sequence runs.
            Close();
            return;
        }

        // Load a solution if the application was started with a specific Beltaro Application filepath
        if (Application.Current.Properties.Contains("ApplicationFilePath"))
        {
            try
            {
                using (ProgressWindow progressWindow = new())
                    await controller.UIController.LoadAndOpenSolutionAsync(Application.Current.Properties["ApplicationFilePath"] as string, progressWindow.Progress, progressWindow.Token);

                // The welcome page is only closed after a load that did not throw.
                CloseDockContent("Welcome Page");
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                UIHelpers.ShowErrorMessageBox(ex);
            }
        }

        Focus();

        // Refreshing packages and checking for updates come last, and each one catches and logs
        // its own errors so they cannot stop startup.
        StartRefreshServerPackages();

        await CheckForApplicationUpdatesAsync();
    }

    private void StartRefreshServerPackages()
    {
        try
        {
            controller.StartRefreshServerPackages();
        }
        catch (Exception ex)
        {
            LogManager.Instance.GetCurrentClassLogger().Log(ex);
        }
    }

    private async Task CheckForApplicationUpdatesAsync()
    {
        try
        {
            await controller.CheckForApplicationUpdatesAsync();
        }
        catch (Exception ex)
        {
            LogManager.Instance.GetCurrentClassLogger().Log(ex);
        }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // The save and debug checks only apply while a solution is loaded. Without a solution the
        // window closes straight away.
        if (controller.UIController.IsSolutionLoaded)
        {
            if (viewModel.Saving)
            {
                MessageBox.Show(this, "Cannot close window while saving the application.", "Close application", MessageBoxButton.OK, MessageBoxImage.Information);
                e.Cancel = true;
                return;
            }

            // if we are in debug mode then we exit before closing.
            if (controller.IsDebugging)
            {
                if (MessageBox.Show(this, "Are you sure you want to stop debugging?", "Stop debugging", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }

                // Debugging is stopped before the solution is closed, so that closing does not run
                // against a live debug session.
                controller.ExitDebugMode();
            }

            controller.UIController.CloseSolution(out bool canceled);

            // The solution close step can still be cancelled by the user, for example at a save
            // prompt, and that cancels the window close too.
            e.Cancel = canceled;
        }

        // The layout is saved only when the close goes ahead. Designers are closed and the
        // debugger layout is left first, so the saved layout is the normal editing layout without
        // document panes.
        if (!e.Cancel)
        {
            CloseAllDesignerWindows();
            controller.DockingLayout.ExitDebuggerLayout();
            controller.DockingLayout.SaveLayout();
            controller.LayoutConfiguration.Persist();
        }

        // The cancel result is exposed so callers can tell whether the close actually happened.
        CloseCancelled = e.Cancel;
    }
    #endregion

    #region Event handlers for UI Controls

    #region File

    private void File_SubmenuOpened(object sender, RoutedEventArgs e)
    {
        // The recent files list is rebuilt each time the menu opens, so it always reflects the
        // current list. An empty list disables the item.
        fileRecentFilesMenuItem.Items.Clear();

        foreach (string filepath in controller.GetRecentSolutionFilePaths())
        {
            var menuItem = new MenuItem
            {
                Header = filepath,
                Tag = filepath,
            };

            menuItem.Click += FileRecentFileMenuItem_Click;
            _ = fileRecentFilesMenuItem.Items.Add(menuItem);
        }

        fileRecentFilesMenuItem.IsEnabled = fileRecentFilesMenuItem.Items.Count > 0;
    }

    private async void FileRecentFileMenuItem_Click(object sender, RoutedEventArgs e) => await OpenFileAsync((sender as MenuItem).Tag.ToString());

    // Without a path, UIController asks for the solution file.
    private async void FileOpenMenuItem_Click(object sender, RoutedEventArgs e) => await OpenFileAsync(null);

    private void FileConfigurationMenuItem_Click(object sender, RoutedEventArgs e) => SettingsWindow.Display(controller);

    private void fileExitMenuItem_Click(object sender, RoutedEventArgs e) => Close();

    #endregion

    #region Window

    private void windowMenuItem_SubmenuOpened(object sender, RoutedEventArgs e) => windowCloseAllMenuItem.IsEnabled = HasOpenDocuments;

    private void windowCloseAllMenuItem_Click(object sender, RoutedEventArgs e) => CloseAllDesignerWindows();

    private void windowResetLayoutMenuItem_Click(object sender, RoutedEventArgs e)
    {
        CloseAllDesignerWindows();
        controller.DockingLayout.ReloadDockPanelContents();
    }
    #endregion

    #region Help
    private void CommunitySiteMenuItem_Click(object sender, RoutedEventArgs e) => WebHelper.DisplayHelp(WebResources.BaseCommunityURL);

    private void LicenseMenuItem_Click(object sender, RoutedEventArgs e) => LicenseWindow.Display(controller.Context.LicenseManager, PortalManager, controller);

    private void HelpAboutMenuItem_Click(object sender, RoutedEventArgs e) => new AboutWindow(controller.Context) { Owner = this }.ShowDialog();
    #endregion

    #endregion

    #region Controller
    /// <summary>
    /// Initialise controller and attach triggers from controller
    /// </summary>
    private void InitializeController(Packages.Api.DebugPluginPackage debugPluginPackage, IApplicationContext context, Configuration.ConfigurationManager configurationManager)
    {
        // Create a new window and controller (both are linked)
        controller = new MainViewController(this, debugPluginPackage, context, configurationManager);

        // Subscribe to controller events.

        // listen to custom debugger events for when the current thread in the debugger changes - required for correctly landing the user in the correct process
        // each time the user steps into a new process.
        controller.SolutionDebugController.ActiveThreadChanged += SolutionDebugController_ActiveThreadChanged;

        // listen for regular events too.
        controller.SolutionDebugController.ThreadPaused += SolutionDebugController_ThreadPaused;

        controller.ComponentDebugController.DebugModeEntered += ComponentDebugController_DebugModeEntered;

        controller.ComponentDebugController.ProcessPaused += ComponentDebugController_ProcessPaused;
    }
    #endregion

    #region Controller Event handlers

    /// <summary>
    /// A paused active thread opens its process in the designer. A null thread is ignored.
    /// </summary>
    private void SolutionDebugController_ActiveThreadChanged(object sender, SolutionDebugController.ActiveThreadChangedEventArgs e)
    {
        if (e.ActiveThread is not null)
        {
            if (e.ActiveThread.IsPaused)
            {
                OpenDebuggedProcess(e.ActiveThread);
            }
            else if (e.ActiveThread.IsRunning && e.DidUserSelectThread)
            {
                // if it is running, and the user manually selected the thread (from the dropdown in UI), then
                // unselect the process that is visible, this prevents the UI from showing a location that is not updating. This is
                // bad because it makes it appear as though the debugger is not advancing, when in fact it is.
                UnselectProcess();
            }
        }
    }

    private void SolutionDebugController_ThreadPaused(object sender, SolutionDebugController.ThreadEventArgs e)
    {
        // Pauses on threads other than the active one do not change which designer is shown.
        if (e.IsActiveThread)
            OpenDebuggedProcess(e.ThreadInfo);
    }

    private void ComponentDebugController_DebugModeEntered(Debug.ComponentDebugController.DebugModeEnteredArgs args)
    {
        // The debugged item is cast to ProcessBase only when IsDebuggingProcess is set. The
        // unstarted thread info stands in until a real thread pauses.
        if (args.IsDebuggingProcess)
            OpenDesignerForDebug((ProcessBase)args.DebuggedItem, DebugHost.UnstartedThreadInfo);
    }

    private void ComponentDebugController_ProcessPaused(IProcessThreadInfo threadInfo) => OpenDebuggedProcess(threadInfo);

    private void OpenDebuggedProcess(IProcessThreadInfo threadInfo)
    {
        var currentItem = GetCurrentItem(threadInfo);

        // When the current item is a function, its owning process is opened. Otherwise the item
        // itself must be a process, and anything else opens nothing.
        var debuggedProcess = (((currentItem as Function)?.GetProcess()) ?? currentItem as ProcessBase);

        if (debuggedProcess != null)
        {
            OpenDesignerForDebug(debuggedProcess, threadInfo);
        }
    }

    private void UnselectProcess()
    {
        var currentProcess = controller.UIController.CurrentProcess;
        if (currentProcess != null)
            currentProcess.IsSelected = false;
    }

    private UIItem GetCurrentItem(IProcessThreadInfo threadInfo)
    {
        // At the pause that ends a step over, the location is taken from the step over end, not
        // from the current function.
        if (threadInfo.PauseReason == ProcessPauseReason.PauseAtEndOfLastFunction)
            return controller.UIController.Get(threadInfo.StepOverFunctionEndLocation);

        // A paused thread is shown at its current function and a running one at its main process.
        // A null id gives null.
        var id = threadInfo.IsPaused ? threadInfo.CurrentFunctionId : threadInfo.MainProcessId;
        if (id != null)
            return controller.UIController.Get(id);
        return null;
    }

    private async Task OpenFileAsync(string filepath)
    {
        try
        {
            using (ProgressWindow progressWindow = new())
                await controller.UIController.LoadAndOpenSolutionAsync(filepath, progressWindow.Progress, progressWindow.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            UIHelpers.ShowErrorMessageBox(ex);
        }
    }

    private void OpenDesignerForDebug(ProcessBase processToDebug, IProcessThreadInfo threadInfo)
    {
        // Check if a dockpane already exists
        ADocumentContent existingDockPane = GetItemDesigner(processToDebug);

        // Pass on whether we are creating a brand new one or not
        bool createdNew = existingDockPane == null;

        // Create/Get a new one
        existingDockPane = GetProcessDesignerAndSetIfNotExists(processToDebug);

        // Only enter debug mode here if we have created a new process designer
        if (createdNew)
            ((ProcessControlDockContent)existingDockPane).ProcessControl.EnterDebugMode(threadInfo);
    }

    #region Application Icon Click

    private void AppIcon_Click(object sender, RoutedEventArgs e)
    {
        // Disable the button while working. If the window is maximized, the app icon will be hidden,
        // so after maximizing or un-maximizing, the app icon needs to be re-enabled.
        appIcon.IsEnabled = false;

        // The menu is shown asynchronously so that the click handler returns before the modal
        // popup loop starts.
        Dispatch(() =>
        {
            var wih = new System.Windows.Interop.WindowInteropHelper(this);
            IntPtr hWnd = wih.Handle,
                   systemMenu = GetSystemMenu(hWnd, false);
            // The enable flag depends on the window state, so the same system menu item is offered
            // differently when the window is maximized and when it is not.
            EnableMenuItem(systemMenu, 0xF030, (uint)(WindowState == WindowState.Maximized ? 1 : 0));
            // When maximized, the menu is anchored to the screen origin instead of Left/Top.
            // Either way it sits just under the top bar, for example Top 100 plus a bar height of
            // 30 plus 2 gives y 132.
            int xPos = (int)(WindowState == WindowState.Maximized ? 0 : Left),
                yPos = (int)((WindowState == WindowState.Maximized ? 0 : Top) + topBar.ActualHeight + 2);

            // A zero result means the menu was dismissed without a choice. A nonzero result is
            // posted back to this window, so the chosen command runs through the normal message
            // handling after the popup has closed.
            int result = TrackPopupMenuEx(systemMenu, 0x100, xPos, yPos, hWnd, IntPtr.Zero);
            if (result != 0)
                _ = PostMessage(hWnd, 0x112, new IntPtr(result), IntPtr.Zero);

            // The button is re-enabled through a second dispatch, so it only happens after the
            // popup call has returned and any posted command has been queued.
            Dispatch(() =>
            {
                appIcon.IsEnabled = true;
            });
        });
    }

    /// <summary>
    /// Dispatch an action, i.e. run it on the UI thread.
    /// </summary>
    /// <param name="action">The action</param>
    void Dispatch(Action action) => new TaskFactory().StartNew(() => Dispatcher.BeginInvoke(action));

    #endregion

    private void UIController_SolutionOpened(string path) => CloseDockContent("Welcome Page");

    #endregion

    #region Methods

    private void Popup_Opened(object sender, EventArgs e) => ((PopupControl)sender).UpdateLayout();
    #endregion

    #region Windows

    #region Designer (Process, Service, Class, DataStructure)

    /// <summary>
    /// Check if there are any open document windows
    /// </summary>
    private bool HasOpenDocuments => GetDocumentWindows<LayoutContent>().Any();

    public void SetIsItemInSolutionExplorerSelectedToTabs(bool isItemInSolutionExplorerSelected)
    {
        foreach (ADocumentContent f in GetDocumentWindows<ADocumentContent>())
            f.IsItemInSolutionExplorerSelected = isItemInSolutionExplorerSelected;    
    }

    public void SetThisProcessIsSelectedInSolutionExplorer(string processTitle)
    {
        foreach (ProcessControlDockContent f in GetDocumentWindows<ProcessControlDockContent>())
            f.ThisProcessIsSelectedInSolutionExplorer = f.Title == processTitle;
    }

    public void SetThisProcessIsSelectedInSolutionExplorer(bool value)
    {
        foreach (ProcessControlDockContent f in GetDocumentWindows<ProcessControlDockContent>())
            f.ThisProcessIsSelectedInSolutionExplorer = value;
    }

    /// <summary>
    /// Get the window + content for the process item if exists, otherwise create a new one and return that.
    /// </summary>
    /// <param name="process">The process</param>
    /// <returns></returns>
    public ADocumentContent GetProcessDesignerAndSetIfNotExists(ProcessBase process)
    {
        bool createdNew = false;

        // Try to find an existing one, if so return it
        var existingDock = GetItemDesigner(process);
        if (existingDock == null)
        {
            existingDock = new ProcessControlDockContent(controller, process);
            createdNew = true;
        }

        existingDock.Show();

        // New designers opened while debugging enter debug mode without thread info.
        // OpenDesignerForDebug does not reach this branch with its own thread, because it calls
        // this method after a new pane is already created.
        if (createdNew && controller.IsDebugging)
            (existingDock as ProcessControlDockContent)?.ProcessControl.EnterDebugMode(null);

        return existingDock;
    }

    /// <summary>
    /// Close all open designers (processes, classes, data structures, services)
    /// </summary>
    public void CloseAllDesignerWindows()
    {
        // We must convert to array, so that we do not get an invalid operation when closing each window
        foreach (var dockPane in GetDocumentWindows<LayoutContent>().ToArray())
            dockPane.Close();
    }

    internal IEnumerable<ContentType> GetDocumentWindows<ContentType>() where ContentType : LayoutContent
    {
        // Only panes docked as documents or floating document windows are counted, so tool panes
        // such as search are never closed or matched here.
        return DockManager.Layout.Descendents().OfType<ContentType>().Where(d => d.Parent is LayoutDocumentPane
                                                                            or LayoutDocumentFloatingWindow);
    }

    /// <summary>
    /// Get the window and content for the settings page, otherwise create a new one
    /// </summary>
    /// <returns></returns>
    internal ADocumentContent GetSettingsDesignerAndSetIfNotExists()
    {
        // An existing settings page is reused, so at most one is opened through this method.
        var existingDock = GetDockContent("Settings Page") ?? new SettingsControlDockContent(controller);
        existingDock.Show();
        return existingDock;
    }

    /// <summary>
    /// Get the window and content for the welcome page, otherwise create a new one
    /// </summary>
    internal ADocumentContent GetWelcomePageAndSetIfNotExists()
    {
        var existingDock = GetDockContent("Welcome Page") ?? new WelcomePageControlDockContent(controller);
        existingDock.Show();
        return existingDock;
    }

    /// <summary>
    /// Get the window and content for item if one exists that is displaying it, otherwise null
    /// </summary>
    /// <param name="item">The item</param>
    /// <returns></returns>
    internal ADocumentContent GetItemDesigner(UIItem item) => GetDockContent(item);

    /// <summary>
    /// Get the window and content whose Tag matches the value, otherwise null
    /// </summary>
    /// <param name="contentTagValue">The content Tag value</param>
    /// <returns></returns>
    internal ADocumentContent GetDockContent(object contentTagValue)
    {
        // A match is either the same Tag reference, the same UIItem Id, or a string equal to a
        // UIItem Tag Id. A string tag such as "Welcome Page" only matches the same string
        // instance, so the reference check matters for those pages.
        return GetDocumentWindows<ADocumentContent>().FirstOrDefault(doc =>
                                                             doc.Tag is not null && doc.Tag == contentTagValue
                                                             ||
                                                             (doc.Tag is UIItem
                                                              && contentTagValue is UIItem
                                                              && (doc.Tag as UIItem).Id == (contentTagValue as UIItem).Id)
                                                             ||
                                                             (doc.Tag is UIItem
                                                              && contentTagValue is string
                                                              && (doc.Tag as UIItem).Id == contentTagValue as string));
    }

    /// <summary>
    /// Close a particular DockContent based on the Tag property
    /// </summary>
    /// <param name="contentTagValue"></param>
    internal void CloseDockContent(object contentTagValue)
    {
        GetDockContent(contentTagValue)?.Close();
    }
    #endregion

    #region Portal

    internal void UpdatePortalSession(Credentials credentials)
    {
        PortalManager.UpdateSession(credentials);
        // A null or logged-out session shows "Log in" on the portal button in place of the user's
        // name.
        viewModel.PortalUserButtonText = PortalManager.CurrentSession.IsLoggedIn ? PortalManager.CurrentSession.DisplayName : "Log in";
    }

    internal async Task LogoutPortalUser()
    {
        // On a failed logout the local session and the WebView2 data are left untouched so the
        // user can retry.
        bool logoutSuccess = await PortalLogout.LogoutUser(PortalManager.LogoutUrl);

        if (!logoutSuccess)
        {
            MessageBox.Show("Unable to log out of the portal. Please try again.",
                     "Portal Logout",
                     MessageBoxButton.OK,
                     MessageBoxImage.Error);
            return;
        }

        DoDesignerPortalCleanUp();
    }

    #endregion

    #endregion

    #region Key Bindings

    /// <summary>
    /// Add key binding for this window
    /// </summary>
    /// <param name="command">The command to bind</param>
    /// <param name="key">The key to when the binding is triggered</param>
    /// <param name="modifierKeys">The key modifiers to use with the key when the KeyBinding is triggered</param>
    internal void AddKeyBinding(ICommand command, Key key, ModifierKeys modifierKeys = ModifierKeys.None)
    {
        // See if we already have a binding
        var existingKeyBinding = InputBindings.OfType<KeyBinding>().FirstOrDefault(b => b.Key == key && b.Modifiers == modifierKeys);

        // If the existing key binding has the same command then just stop
        if (existingKeyBinding != null)
        {
            if (existingKeyBinding.Command == command)
                return;

            // Otherwise remove the existing one so we can replace it
            InputBindings.Remove(existingKeyBinding);
        }

        // Add the new key binding
        InputBindings.Add(new KeyBinding(command, new KeyGesture(key, modifierKeys)));
    }

    /// <summary>
    /// Remove an key binding for the command specified
    /// </summary>
    /// <param name="command">The command of the KeyBinding to remove for this window</param>
    internal void RemoveKeyBinding(ICommand command)
    {
        // See if we already have a binding
        var existingKeyBinding = InputBindings.OfType<KeyBinding>().FirstOrDefault(b => b.Command == command);

        if (existingKeyBinding != null)
            InputBindings.Remove(existingKeyBinding);
    }

    #endregion

    #region Window Drag Behaviour

    private void WindowDrag_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
        {
            SwitchState();
        }
        else if (e.ChangedButton == MouseButton.Left)
        {
            // The flag lets the next mouse move restore a maximized window under the cursor.
            // MouseUp and MouseLeave clear it, so only a drag that continues straight on from the
            // press uses it.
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
            // The flag is cleared first so the restore happens at most once per press.
            restoreOnMove = false;

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            double mouseX = PointToScreen(Mouse.GetPosition(this)).X;
            double restoreWidth = RestoreBounds.Width;
            // The restored window is centred horizontally on the cursor. For example, with the
            // cursor at 800 and a restore width of 600, Left becomes 500.
            double dragX = mouseX - restoreWidth / 2;

            WindowState = WindowState.Normal;
            Left = dragX;
            Top = 0;

            DragMove();
        }
    }

    private void SwitchState()
    {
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

    #endregion

    #region Search behaviour
    #region Top Bar Search
    private void searchSolutionTextBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            string searchText = ((TextBox)sender).Text;
            Search(searchText);
        }
    }

    private void Search(string searchText)
    {
        // Empty search text does nothing, and the search pane is only shown and activated when
        // there is text to search for.
        if (!string.IsNullOrEmpty(searchText))
        {
            controller.UIController.SearchSolution(searchText);
            controller.SearchDockContentVisible = true;
            controller.SearchDockContent.IsActive = true;
        }
    }

    private void clearSearchButton_Click(object sender, RoutedEventArgs e)
    {
        // The view model is assigned after InitializeComponent, so it can still be null if this
        // handler runs before construction finishes.
        if (viewModel == null)
            return;

        viewModel.SearchText = string.Empty;
        return;
    }

    private void searchButton_Click(object sender, RoutedEventArgs e)
    {
        string searchText = searchSolutionTextBox.Text;
        Search(searchText);
    }
    #endregion
    #endregion

    #region Portal Login/Logout
    private async Task InitializePortalManager()
    {
        PortalManager = new PortalManager(controller.Context);
        await PortalManager.LoadSessionAtStartup();
        viewModel.PortalUserButtonText = PortalManager.CurrentSession.IsLoggedIn ? PortalManager.CurrentSession.DisplayName : "Log in";
    }

    private async void portalUserButton_Click(object sender, RoutedEventArgs e)
    {
        if (!PortalManager.CurrentSession.IsLoggedIn)
        {
            // The toggle is unchecked before login so the logout popup does not open for a
            // logged-out user. Only a successful login updates the session.
            portalUserToggleButton.IsChecked = false;
            (bool currentSessionIsLoggedIn, var credentials) = await controller.TryDoPortalLogin();

            if (currentSessionIsLoggedIn)
                UpdatePortalSession(credentials);
        }
        else
        {
            // While logged in, a click keeps the toggle checked, so the bound logout popup stays
            // open.
            portalUserToggleButton.IsChecked = true;
        }
    }

    private async void LogoutPortalUserLink_Click(object sender, RoutedEventArgs e)
    {
        if (PortalManager.CurrentSession.IsLoggedIn)
        {
            // The popup is closed before the awaited logout, so the link cannot be clicked again
            // while the logout is running.
            portalUserToggleButton.IsChecked = false;
            await LogoutPortalUser();
        }
    }

    public bool CloseCancelled { get; set; }

    internal PortalManager PortalManager { get; private set; }

    private void DoDesignerPortalCleanUp()
    {
        UpdatePortalSession(null);
        // The WebView2 user data folder is deleted after the session is cleared, so the next login
        // does not reuse its stored state. A missing folder is skipped.
        string portalWebView2UserDataFolderPath = Path.Combine(Path.GetTempPath(), "Beltaro_PortalWebView");
        if (Directory.Exists(portalWebView2UserDataFolderPath))
            Directory.Delete(portalWebView2UserDataFolderPath, true);
    }
    #endregion

    #region DLL Imports

    /// <summary>
    /// Retrieves the handle to the system menu of the specified window.
    /// </summary>
    /// <param name="hWnd">A handle to the window that owns the system menu.</param>
    /// <param name="bRevert">
    /// Specifies whether the menu should revert to the default
    /// state.
    /// </param>
    /// <returns>
    /// Returns the handle to the system menu. Otherwise, it returns
    /// <see langword="default"/> if <paramref name="bRevert"/> is 'true',
    /// but the specified window does not have a system menu.
    /// </returns>
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    /// <summary>
    /// Displays a shortcut menu at the specified location.
    /// </summary>
    /// <param name="hmenu">
    /// A handle to the shortcut menu to be displayed. This handle can be obtained
    /// by calling the <c>CreatePopupMenu</c> function to create a new shortcut menu
    /// or by calling the <c>GetSubMenu</c> function to retrieve a handle to the
    /// shortcut menu associated with a menu item.
    /// </param>
    /// <param name="fuFlags">
    /// Use zero or more of the following flags to specify options
    /// for the function: <c>TPM_NONOTIFY</c>, <c>TPM_RETURNCMD</c>,
    /// <c>TPM_HORIZONTAL</c>, <c>TPM_VERTICAL</c>, <c>TPM_LEFTALIGN</c>, <c>TPM_TOPALIGN</c>,
    /// <c>TPM_RIGHTALIGN</c>, <c>TPM_BOTTOMALIGN</c>, <c>TPM_HORPOSANIMATION</c>,
    /// <c>TPM_VERPOSANIMATION</c>, <c>TPM_NOANIMATION</c>.
    /// </param>
    /// <param name="x">
    /// The horizontal location of the shortcut menu, in screen coordinates.
    /// </param>
    /// <param name="y">
    /// The vertical location of the shortcut menu, in screen coordinates.
    /// </param>
    /// <param name="hwnd">
    /// A handle to the window that owns the shortcut menu.
    /// </param>
    /// <param name="lptpm">
    /// An optional pointer to a <c>TPMPARAMS</c> structure that specifies additional
    /// screen area that will not overlapped.
    /// </param>
    /// <returns>
    /// If you specify the <c>TPM_RETURNCMD</c> flag, the return value is the menu-item
    /// identifier of the item that the user selected.
    /// If you do not specify <c>TPM_RETURNCMD</c>, the return value is nonzero if
    /// the function succeeds and <see langword="default"/> if it fails.
    /// To get extended error information, call <see cref="Marshal.GetLastPInvokeError"/>.
    /// </returns>
    [DllImport("user32.dll")]
    private static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

    /// <summary>
    /// Places (posts) a message in the message queue associated with the thread that
    /// created the specified window and returns without waiting for the thread to
    /// process the message.
    /// </summary>
    /// <param name="hWnd">
    /// A handle to the window whose window procedure is to receive the message.
    /// </param>
    /// <param name="Msg">
    /// The message to be posted.
    /// For more information, see the Remarks section.
    /// </param>
    /// <param name="wParam">
    /// Additional message-specific information.
    /// </param>
    /// <param name="lParam">
    /// Additional message-specific information.
    /// </param>
    /// <returns>
    /// If the function succeeds, the return value is nonzero. If the function fails,
    /// the return value is <see langword="default"/>.
    /// To get extended error information, call <see cref="Marshal.GetLastPInvokeError"/>.
    /// </returns>
    /// <remarks>
    /// Messages in a message queue are retrieved by calls to <c>GetMessage</c>
    /// or <c>PeekMessage</c>.
    ///
    /// Applications that need to communicate using HWND_BROADCAST should use the
    /// <c>RegisterWindowMessage</c> function to obtain a unique message for
    /// inter-application communication.
    ///
    /// The system only does marshalling for system messages.
    /// If you send a message that the system does not recognize, the <b>PostMessage</b>
    /// function will fail.
    /// You must marshal the parameters yourself.
    /// </remarks>
    [DllImport("user32.dll")]
    private static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Enables, disables, or grays the specified menu item.
    /// </summary>
    /// <param name="hMenu">
    /// A handle to the menu.
    /// </param>
    /// <param name="uIDEnableItem">
    /// Specifies the menu item to be enabled, disabled, or grayed, as determined by the <paramref name="uEnable"/> parameter.
    /// If the <paramref name="uEnable"/> parameter specifies <c>MF_BYPOSITION</c> this parameter is the zero-based relative position of the menu
    /// item; otherwise it is the identifier of the menu item.
    /// </param>
    /// <param name="uEnable">
    /// Controls the interpretation of the uIDEnableItem parameter and indicate whether the menu item is enabled, disabled, or grayed.
    /// This parameter must be a <see langword="enum"/> value containing:
    /// - <c>MF_BYCOMMAND</c> Indicates that uIDEnableItem gives the identifier of the menu item. If neither the MF_BYCOMMAND nor MF_BYPOSITION flag is specified, the MF_BYCOMMAND flag is the default flag.
    /// - <c>MF_BYPOSITION</c> Indicates that uIDEnableItem gives the zero-based relative position of the menu item.
    /// - <c>MF_DISABLED</c> Indicates that the menu item is disabled, but not grayed, so it cannot be selected.
    /// - <c>MF_ENABLED</c> Indicates that the menu item is enabled and restored from a grayed state so that it can be selected.
    /// - <c>MF_GRAYED</c> Indicates that the menu item is disabled and grayed so it cannot be selected.
    /// </param>
    /// <returns>
    /// Returns the previous state of the menu item, if successful.
    /// -1 if the menu item does not exist.
    /// To get extended error information, call GetLastError.
    /// </returns>
    [DllImport("user32.dll")]
    private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

    #endregion

}
