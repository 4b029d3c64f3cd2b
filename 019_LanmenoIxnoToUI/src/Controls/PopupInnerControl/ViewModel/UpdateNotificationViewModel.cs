/*
 * Sets up the shared popup view model as an update notice: it shows a release-notes link built
 * from the update's version and offers a command that hides the popup and passes the update to the
 * controller for installation.
 */
using System.Windows.Input;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.PopupInnerControl.ViewModel
{
    internal sealed class UpdateNotificationViewModel : PopupInnerControlViewModel
    {
        public UpdateNotificationViewModel(MainViewController controller, Lanmeno.Beltaro.Common.Sdk.Interfaces.IApplicationUpdateInfo updateInfo)
        {
            IsUpdateNotification = true;
            TextBeforeUri = "A new designer is available.";
            TextAfterUriContinue = string.Empty;
            // The continuation text is empty, so the second text block stays hidden.
            SecondTextblockVisible = !string.IsNullOrEmpty(TextAfterUriContinue);
            CloseButtonVisible = false;
            // The version string is captured once, so the label and the release-notes link show
            // the same text.
            var newVersion = updateInfo.Version.ToString();
            ReleaseNotesVisible = true;
            ReleaseNotesText = $"Read more about version {newVersion}";
            ReleaseNotesCommand = new DelegateCommand(() =>
            {
                WebHelper.DisplayHelp(string.Format(Common.Sdk.WebResources.BeltaroReleaseNotesUrlFormatForDesigner, newVersion));
            });
            InstallNowCommand = new DelegateCommand(() =>
            {
                PopupVisible = false;
                controller.InstallUpdates(updateInfo);
            });
        }

        public ICommand InstallNowCommand { get; private set; }
    }
}
