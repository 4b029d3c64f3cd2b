/*
 * Fills the shared popup view model with the texts and buttons for a plugin-update notice. Its
 * install command hides the popup and opens the packages window on the updates list.
 */
using System;
using System.Windows.Input;
using Lanmeno.Beltaro.Plugin.UI.Helpers;

namespace Lanmeno.IxnoTo.Process.Controls.PopupInnerControl.ViewModel
{
    /// <summary>
    /// Represents the popup control as an update notification
    /// </summary>
    public class ComponentUpdateNotificationViewModel : PopupInnerControlViewModel
    {
        public ComponentUpdateNotificationViewModel(MainViewController controller, int updateCount)
        {
            IsUpdateNotification = true;
            TextBeforeUri = "Plugin updates available";
            SecondTextblockVisible = true;
            // With updateCount 1 the singular sentence is used; with 3 the result is "There are 3
            // plugin updates available."
            TextAfterUriContinue = updateCount == 1 ? "There is 1 plugin update available" : String.Format("There are {0} plugin updates available.", updateCount);
            CloseButtonVisible = false;
            InstallNowCommand = new DelegateCommand(() =>
            {
                // The popup is hidden before the packages window opens.
                PopupVisible = false;
                Windows.PackagesWindow.PackagesWindow.Display(controller, Windows.PackagesWindow.Models.PackageType.Updates);
            });
        }

        /// <summary>
        /// Gets the install now command
        /// </summary>
        public ICommand InstallNowCommand { get; private set; }
    }
}
