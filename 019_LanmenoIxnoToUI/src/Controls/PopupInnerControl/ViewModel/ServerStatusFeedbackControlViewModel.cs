/*
 * Sets up the shared popup view model as a server status notice, showing the close button, second
 * text block and open-server button instead of update content.
 */
namespace Lanmeno.IxnoTo.UI.Controls.PopupInnerControl.ViewModel
{
    internal class ServerStatusFeedbackControlViewModel : PopupInnerControlViewModel
    {
        public string ServerName { get; set; }

        public ServerStatusFeedbackControlViewModel()
        {
            IsServerStatusFeedbackNotification = true;
            IsUpdateNotification = false;
            CloseButtonVisible = true;
            SecondTextblockVisible = true;
            OpenServerButtonVisible = true;
        }
    }
}
