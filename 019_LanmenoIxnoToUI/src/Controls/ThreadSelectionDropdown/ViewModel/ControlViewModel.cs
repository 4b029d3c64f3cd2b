using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanmeno.IxnoTo.Api.Debug;

namespace Lanmeno.IxnoTo.UI.Controls.ThreadSelectionDropdown.ViewModel
{
    /// <summary>
    /// The threads of the solution being debugged; selecting one makes it the debugger's active
    /// thread.
    /// </summary>
    internal sealed class ControlViewModel : INotifyPropertyChanged
    {
        private readonly MainViewController controller;
        private bool isDebugging;
        private bool hasUnseenChanges;

        public ControlViewModel(MainViewController controller)
        {
            this.controller = controller;
            var debugController = controller.SolutionDebugController;

            debugController.DebugModeEntered += (sender, args) =>
            {
                Threads.Clear();
                IsDebugging = true;
            };
            debugController.DebugModeExited += (sender, args) =>
            {
                IsDebugging = false;
                Threads.Clear();
                HasUnseenChanges = false;
            };
            debugController.ThreadAdded += (sender, args) =>
            {
                Threads.Add(args.ThreadInfo);
                HasUnseenChanges = true;
            };
            debugController.ThreadFinished += (sender, args) =>
            {
                var finished = Threads.FirstOrDefault(t => t.Id == args.ThreadInfo.Id);
                if (finished != null)
                    Threads.Remove(finished);
                HasUnseenChanges = true;
            };
            debugController.ActiveThreadChanged += (sender, args) => OnPropertyChanged(nameof(SelectedThread));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<IProcessThreadInfo> Threads { get; } = [];

        public IProcessThreadInfo SelectedThread
        {
            get => Threads.FirstOrDefault(t => t.Id == controller.SolutionDebugController.ActiveThread?.Id);
            set
            {
                if (value != null)
                    controller.SolutionDebugController.SetActiveThread(value, true);
            }
        }

        public bool IsDebugging
        {
            get => isDebugging;
            private set { isDebugging = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// True when threads came or went since the user last opened the list.
        /// </summary>
        public bool HasUnseenChanges
        {
            get => hasUnseenChanges;
            private set { hasUnseenChanges = value; OnPropertyChanged(); }
        }

        public void SetDidSeeChanges() => HasUnseenChanges = false;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
