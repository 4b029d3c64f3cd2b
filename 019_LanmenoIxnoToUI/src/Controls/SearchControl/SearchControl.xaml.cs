using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Controls.SearchControl
{
    /// <summary>
    /// Interaction logic for SearchControl.xaml
    /// </summary>
    internal partial class SearchControl : UserControl
    {
        public SearchControl(MainViewController controller)
        {
            // A missing controller is rejected before anything is built.
            if (controller == null) { throw new System.ArgumentNullException(nameof(controller)); }

            InitializeComponent();

            DataContext = new ViewModel.ControlViewModel(controller);
        }

        //Make sure that when the listview receives focus, the focus is moved to the
        //selected item
        private void searchListView_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Act only when the list itself takes focus through its ScrollViewer; focus landing on
            // an item is left alone.
            if (e.OriginalSource is System.Windows.Controls.ScrollViewer)
            {
                ListView listView = sender as ListView;
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(listView.SelectedItem) as ListViewItem;
                // ContainerFromItem yields null when nothing is selected or no container exists,
                // and focus then stays put.
                item?.Focus();
            }
        }
    }
}
