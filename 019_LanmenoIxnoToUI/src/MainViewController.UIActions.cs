/*
 * Holds the controller's UI-facing state and navigation. That state covers the dockable panes and
 * their visibility flags, the command and debug-controller objects, settings passed straight
 * through to the configuration manager, and the id of one read-mode process tab. The visibility
 * properties go through IsDockContentVisible and SetDockContentVisibility. The panes themselves
 * are created in InitializeChildWindows, so until then a getter reports false and a setter cannot
 * be used. Selection starts from a validation record or a domain item, maps it to its UI item
 * through UIController.Get, and then either opens the matching designer or selects a node in the
 * solution tree or process designer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Api.Validation;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.UI.Commands;
using Lanmeno.IxnoTo.UI.Configuration;
using Lanmeno.IxnoTo.UI.Controls.SettingsControl;
using Lanmeno.IxnoTo.UI.Debug;
using Lanmeno.IxnoTo.UI.Layout;

namespace Lanmeno.IxnoTo.UI
{
    internal sealed partial class MainViewController
    {
        public MainView MainView { get; private set; }

        public DockingLayout DockingLayout { get; private set; }
        public WindowLayout LayoutConfiguration { get; private set; }

        public BeltaroUICommands UICommands { get; private set; }
        public SolutionDebugCommands SolutionDebugCommands { get; private set; }
        public ComponentDebugCommands ComponentDebugCommands { get; private set; }
        public SolutionCommands SolutionCommands { get; private set; }

        public BreakpointsController BreakpointsController { get; }
        public LogpointsController LogpointsController { get; }
        public SolutionDebugController SolutionDebugController { get; }
        public ComponentDebugController ComponentDebugController { get; }

        public Api.UIController UIController { get; }
        public Installation.IApplicationContext Context { get; }

        public SolutionControlDockContent SolutionDockContent { get; private set; }
        public bool SolutionDockContentVisible
        {
            // Reports false while the pane has not been created yet.
            get => IsDockContentVisible(SolutionDockContent);
            // The pane must already exist, because SetDockContentVisibility calls Show or Hide on
            // it without a null check.
            set => SetDockContentVisibility(SolutionDockContent, value);
        }

        public PropertyControlDockContent PropertyDockContent { get; private set; }
        public bool PropertyDockContentVisible
        {
            get => IsDockContentVisible(PropertyDockContent);
            set => SetDockContentVisibility(PropertyDockContent, value);
        }

        public OutputControlDockContent OutputDockContent { get; private set; }
        public bool OutputDockContentVisible
        {
            get => IsDockContentVisible(OutputDockContent);
            set => SetDockContentVisibility(OutputDockContent, value);
        }

        public ValidationControlDockContent ValidationDockContent { get; private set; }
        public bool ValidationDockContentVisible
        {
            get => IsDockContentVisible(ValidationDockContent);
            set => SetDockContentVisibility(ValidationDockContent, value);
        }

        public TestExplorerControlDockContent TestExplorerDockContent { get; private set; }
        public bool TestExplorerDockContentVisible
        {
            get => IsDockContentVisible(TestExplorerDockContent);
            set => SetDockContentVisibility(TestExplorerDockContent, value);
        }

        public DebugOutputControlDockContent DebugOutputDockContent { get; private set; }
        public DebugCallStackControlDockContent DebugCallStackDockContent { get; private set; }
        public DebugValueControlDockContent DebugValuesDockContent { get; private set; }

        public SearchControlDockContent SearchDockContent { get; private set; }
        public bool SearchDockContentVisible
        {
            get => IsDockContentVisible(SearchDockContent);
            set => SetDockContentVisibility(SearchDockContent, value);
        }

        public FindReferencesControlDockContent FindReferencesDockContent { get; private set; }
        public bool FindReferencesDockContentVisible
        {
            get => IsDockContentVisible(FindReferencesDockContent);
            set => SetDockContentVisibility(FindReferencesDockContent, value);
        }

        public PluginControlDockContent PluginDockContent { get; private set; }
        public bool PluginDockContentVisible
        {
            get => IsDockContentVisible(PluginDockContent);
            set => SetDockContentVisibility(PluginDockContent, value);
        }

        /// <summary>
        /// Holds the id of the process tab opened in read mode, or null when there is none.
        /// CloseReadModeProcessEditorTab uses it to find and close that tab.
        /// </summary>
        public string ReadModeProcessId { get; private set; }

        public event EventHandler DebugModeEntered;
        public event EventHandler DebugModeExiting;
        public event EventHandler DebugModeExited;

        public string DefaultSolutionDirectory
        {
            // These settings properties read and write the configuration manager directly and keep
            // no copy in this class.
            get => configurationManager.DefaultSolutionDirectory;
            set => configurationManager.DefaultSolutionDirectory = value;
        }

        public Server[] ServerConfigList
        {
            get => configurationManager.Servers;
            set => configurationManager.Servers = value;
        }

        public string LastDeployedServerName
        {
            get => configurationManager.LastDeployedServerName;
            set => configurationManager.LastDeployedServerName = value;
        }

        public bool ShowBlankSlateServiceEventPopup
        {
            get => configurationManager.ShowBlankSlateServiceEventPopup;
            set => configurationManager.ShowBlankSlateServiceEventPopup = value;
        }

        /// <summary>
        /// This property is read-only here. It can only be turned off through
        /// DisableAddPluginsAnimationPopup.
        /// </summary>
        public bool IsAddPluginsAnimationEnabled => configurationManager.IsAddPluginsAnimationEnabled;

        public Themes.IxnoToTheme Theme
        {
            // The theme is stored as a name. Enum.Parse is case-sensitive and throws if the stored
            // name is not a IxnoToTheme member.
            get => (Themes.IxnoToTheme)Enum.Parse(typeof(Themes.IxnoToTheme), configurationManager.Theme);
            // Storing the enum's name keeps it parseable by the getter above.
            set => configurationManager.Theme = value.ToString();
        }

        public bool IsDebugging
        {
            // True when either the solution debugger or the component debugger is active.
            get => SolutionDebugController.IsDebugging || ComponentDebugController.IsDebugging;
        }

        public void DisableAddPluginsAnimationPopup()
        {
            configurationManager.DisableAddPluginsAnimation();
        }

        public IEnumerable<string> GetRecentSolutionFilePaths()
        {
            return configurationManager.GetRecentSolutionFilePaths();
        }

        public ControlTemplate GetImage(AppIcon appIcon)
        {
            return IconManager.GetIcon(appIcon);
        }

        public void SelectItem(SimpleValidationRecord simpleValidation)
        {
            // A null record, or a record without an item, selects nothing.
            if (simpleValidation?.Item == null)
            {
                return;
            }

            // A solution record whose display name is "Names" opens the settings designer instead
            // of selecting a tree node.
            if (simpleValidation.Item is Domain.Solution && simpleValidation.DisplayName == "Names")
            {
                MainView.GetSettingsDesignerAndSetIfNotExists();
                return;
            }

            SelectItem(simpleValidation.Item);
        }

        public void SelectProcess(ProcessBase processUiItem)
        {
            MainView.GetProcessDesignerAndSetIfNotExists(processUiItem);
            SolutionDockContent.SolutionControl.SelectNode(processUiItem);
        }

        public void SelectItem(Domain.DomainItem item)
        {
            // The casts below assume the UI item matches the domain type: Setting for
            // Domain.Setting and ProcessBase for Domain.ProcessBase. Otherwise they throw
            // InvalidCastException.
            UIItem uiItem = UIController.Get(item);

            if (item is Domain.Setting)
            {
                var setting = (Setting)uiItem;
                // Assumes the settings designer's content is a SettingsControl.
                var settingsControl = (SettingsControl)MainView.GetSettingsDesignerAndSetIfNotExists().Content;
                settingsControl.SelectSetting(setting);
            }
            else if (item is Domain.ProcessBase)
            {
                var process = (ProcessBase)uiItem;
                MainView.GetProcessDesignerAndSetIfNotExists(process);
                SolutionDockContent.SolutionControl.SelectNode(process);
            }
            else if (item is Domain.Function or Domain.ExecutionPath)
            {
                var processItem = FindProcess(item);
                if (processItem != null)
                {
                    var processUiItem = UIController.Get<ProcessBase>(processItem);
                    var processDesigner = (ProcessControlDockContent)MainView.GetProcessDesignerAndSetIfNotExists(processUiItem);
                    processDesigner.ProcessControl.SelectItemNode(uiItem);
                }
            }
            else
            {
                // Every other item type is selected in the solution tree.
                SolutionDockContent.SolutionControl.SelectNode(uiItem);
            }
        }

        public void ResetReadModeProcessId()
        {
            ReadModeProcessId = null;
        }

        public void AssignNewReadModeProcessId(string processId)
        {
            ReadModeProcessId = processId;
        }

        public void CloseReadModeProcessEditorTab()
        {
            if (ReadModeProcessId != null)
            {
                // The tab may already be closed or may not be a process tab. The id is cleared in
                // either case.
                if (MainView.GetDockContent(ReadModeProcessId) is ProcessControlDockContent processDockContent)
                {
                    processDockContent.Close();
                }

                ResetReadModeProcessId();
            }
        }

        /// <summary>
        /// Shows inactive process tabs for drag and drop purposes.
        /// </summary>
        public void ShowInactiveProcessTabsForDragDrop()
        {
            // Passes every open process document window to the drag-and-drop helper.
            processTabDragDrop.ShowInactiveProcessTabsForDragDrop(MainView.GetDocumentWindows<ProcessControlDockContent>());
        }

        /// <summary>
        /// Removes the highlighting and close buttons that are applied for drag and drop purposes.
        /// </summary>
        public void RemoveProcessTabDragDropIndicators()
        {
            processTabDragDrop.RemoveProcessTabDragDropIndicators();
        }

        private static Domain.ProcessBase FindProcess(Domain.DomainItem item)
        {
            // Walks up the Parent chain. A function inside a process returns that process, and a
            // process returns itself. An item with no process ancestor returns null, and casting
            // null is allowed.
            while (item != null && item is not Domain.ProcessBase)
            {
                item = item.Parent;
            }

            return (Domain.ProcessBase)item;
        }

        private void SetDockContentVisibility(ADockableContent dockContent, bool show)
        {
            if (show)
            {
                dockContent.Show();
            }
            else
            {
                dockContent.Hide();
            }
        }

        private bool IsDockContentVisible(ADockableContent dockContent)
        {
            // A pane that has not been created counts as hidden.
            return dockContent != null && !dockContent.IsHidden;
        }

        private void InitializeChildWindows()
        {
            // Each pane is given this controller, which it can use to reach the rest of the UI.
            SolutionDockContent = new SolutionControlDockContent(this);
            PropertyDockContent = new PropertyControlDockContent(this);
            OutputDockContent = new OutputControlDockContent(this);
            PluginDockContent = new PluginControlDockContent(this);
            ValidationDockContent = new ValidationControlDockContent(this);
            DebugOutputDockContent = new DebugOutputControlDockContent(this);
            DebugCallStackDockContent = new DebugCallStackControlDockContent(this);
            DebugValuesDockContent = new DebugValueControlDockContent(this);
            SearchDockContent = new SearchControlDockContent(this);
            FindReferencesDockContent = new FindReferencesControlDockContent(this);
            TestExplorerDockContent = new TestExplorerControlDockContent(this);

            // Starts with no read-mode tab.
            ResetReadModeProcessId();
        }

        private void OpenProcessDesigners(IEnumerable<Domain.ProcessBase> processes)
        {
            // Processes added while UIController is busy with undo or redo do not get designers
            // opened.
            if (UIController.IsBusyWithUndoRedo)
            {
                return;
            }

            foreach (var process in processes)
            {
                // Each domain process is mapped to its UI item before its designer is requested.
                MainView.GetProcessDesignerAndSetIfNotExists(UIController.Get<ProcessBase>(process));
            }
        }

        private void CloseItemDesigners(IEnumerable<Domain.DomainItem> items)
        {
            // Covers both the removed items that are processes and every process nested under any
            // removed item. For example, removing a container that holds two processes closes both
            // of their tabs.
            var processes = items.OfType<Domain.ProcessBase>().Concat(items.SelectMany(x => x.GetDescendantsOfType<Domain.ProcessBase>()));
            foreach (var process in processes)
            {
                // Designer tabs are looked up by the process Id.
                MainView.CloseDockContent(process.Id);
            }
        }
    }
}
