using System.Linq;
using Lanmeno.IxnoTo.Process.Controls.SettingsControl;
using Lanmeno.IxnoTo.API.Model;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// The dockable container for the solution settings window.
    /// </summary>
    public class SettingsControlDockContent : ADocumentContent
    {
        private MainViewController controller;
        SettingsControl settings;

        /// <summary>
        /// Simple object used for the tag of solution settings
        /// </summary>
        internal const string SettingsPageIdentifier = "Settings Page";

        public override object Tag => SettingsPageIdentifier;

        public SettingsControlDockContent(MainViewController controller) : base(controller)
        {
            this.controller = controller;

            settings = new SettingsControl(controller.UIController, this);
            this.controller.DebugController.DebugModeEntered += debugger_DebugModeEntered;
            this.controller.DebugController.DebugModeFinished += debugger_DebugModeFinished;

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
                controller.CloseReadModeProcessEditorTab();
                if (controller.UIController.IsSolutionLoaded)
                {
                    controller.UIController.CurrentSolution.IsSelected = true;
                }

                // Update the current object if it was one of our Settings
                if (!(controller.UIController.CurrentObject is Setting))
                {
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
                IsItemInSolutionExplorerSelected = false;
                mainViewController.MainView.DockManager.ActiveContent = this;
            }
        }

        private void SettingsControlDockContent_Closed(object sender, System.EventArgs e)
        {
            settings.Dispose(); // Dispose of the settings to unregister from the Settings Changed UIController event
        }

        private void debugger_DebugModeEntered(ProcessBase processtodebug)
        {
            settings.IsEnabled = false;
        }

        private void debugger_DebugModeFinished()
        {
            settings.IsEnabled = true;
        }
    }
}
