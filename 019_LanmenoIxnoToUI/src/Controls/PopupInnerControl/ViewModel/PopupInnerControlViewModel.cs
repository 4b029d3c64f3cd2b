/*
 * Base for the popup's content: derived classes set the texts, the flags and ReleaseNotesCommand.
 * Only PopupVisible raises PropertyChanged. The other properties must therefore be set before the
 * popup binds to the view model; later changes to them do not reach the view.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.PopupInnerControl.ViewModel
{
    /// <summary>
    /// What the main window's feedback popup shows: an update notice or a server status message.
    /// </summary>
    internal abstract class PopupInnerControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so a new view model opens the popup as soon as it becomes the data context.
        /// </summary>
        private bool popupVisible = true;

        protected PopupInnerControlViewModel()
        {
            // Closing only hides the popup; the view model keeps its content.
            CloseCommand = new DelegateCommand(() => PopupVisible = false);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsUpdateNotification { get; set; }

        public bool IsServerStatusFeedbackNotification { get; set; }

        public string TextBeforeUri { get; set; }

        public string TextAfterUriContinue { get; set; }

        public bool SecondTextblockVisible { get; set; }

        public bool CloseButtonVisible { get; set; }

        public bool OpenServerButtonVisible { get; set; }

        public bool ReleaseNotesVisible { get; set; }

        public string ReleaseNotesText { get; set; }

        public ICommand ReleaseNotesCommand { get; set; }

        public ICommand CloseCommand { get; }

        public bool PopupVisible
        {
            get => popupVisible;
            set
            {
                // Raises the event even when the value is unchanged.
                popupVisible = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
