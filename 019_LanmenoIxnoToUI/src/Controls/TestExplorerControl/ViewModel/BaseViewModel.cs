using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.ViewModel
{
    /// <summary>
    /// An item of the test explorer tree: a test project, a test folder or a test.
    /// </summary>
    internal abstract class BaseViewModel : INotifyPropertyChanged
    {
        private State state;

        protected BaseViewModel(Domain.DomainItem item)
        {
            Id = item.Id;
            Name = item.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; }

        public string Name { get; }

        public ObservableCollection<BaseViewModel> Children { get; } = [];

        public State State
        {
            get => state;
            set { state = value; OnPropertyChanged(); }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal sealed class TestProjectViewModel(Domain.TestProject testProject) : BaseViewModel(testProject);

    internal sealed class TestFolderViewModel(Domain.Folder folder) : BaseViewModel(folder);

    internal sealed class TestViewModel(Domain.ProcessBase test) : BaseViewModel(test);
}
