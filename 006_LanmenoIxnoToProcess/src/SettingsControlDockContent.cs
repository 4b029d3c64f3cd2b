using System.Linq;
using Lanmeno.IxnoTo.UI.Controls.SettingsControl;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the solution settings window.
    /// </summary>
    internal class SettingsControlDockContent : ADocumentContent
    {
        private MainViewController controller;
        SettingsControl settings;

        /// <summary>
        /// Simple object used for the tag of solution settings
        /// </summary>
        internal const string SettingsPageIdentifier = "Settings Page";

        /// <summary>
        /// A constant tag lets the settings tab be told apart from process tabs, whose tag is the
        /// process.
        /// </summary>
        public override object Tag => SettingsPageIdentifier;

        public SettingsControlDockContent(MainViewController controller) : base(controller)
        {
            this.controller = controller;

            settings = new SettingsControl(controller.UIController, this);
            // Settings are disabled while debugging and re-enabled when debug mode exits.
            this.controller.DebugModeEntered += debugger_DebugModeEntered;
            this.controller.DebugModeExited += debugger_DebugModeFinished;

            var title = "Settings";
            Title = title;
            ToolTip = title;
            Content = settings;

            // Update settings page if active
            IsActiveChanged += SettingsControlDockContent_IsActiveChanged;

            // Dispose of the settings when closed
            Closed += SettingsControlDockContent_Closed;
        }

        private void SettingsControlDockContent_IsActiveChanged(object sender, System.EventArgs e)
        {
            if (IsActive)
            {
                // Activating settings closes any read-mode process tab.
                controller.CloseReadModeProcessEditorTab();
                if (controller.UIController.IsSolutionLoaded)
                {
                    // Marking the solution selected requires a loaded solution.
                    controller.UIController.CurrentSolution.IsSelected = true;
                }

                // Update the current object if it was one of our Settings
                if (!(controller.UIController.CurrentObject is Setting))
                {
                    // A current Setting is left alone. Otherwise the list selection is restored,
                    // or CurrentObject is cleared if nothing is selected.
                    var selectedSetting = settings.SettingsListView.SelectedItem as Setting;

                    if (selectedSetting != null)
                    {
                        controller.UIController.CurrentObject = selectedSetting;
                    }
                    else
                    {
                        controller.UIController.CurrentObject = null;
                    }
                }
                // The flag is cleared before ActiveContent is set to this tab.
                IsItemInSolutionExplorerSelected = false;
                mainViewController.MainView.DockManager.ActiveContent = this;
            }
        }

        private void SettingsControlDockContent_Closed(object sender, System.EventArgs e)
        {
            settings.Dispose(); // Dispose of the settings to unregister from the Settings Changed UIController event
        }

        private void debugger_DebugModeEntered(object sender, System.EventArgs e)
        {
            // Changes are blocked while debug mode is active.
            settings.IsEnabled = false;
        }

        private void debugger_DebugModeFinished(object sender, System.EventArgs e)
        {
            settings.IsEnabled = true;
        }
    }
}
