using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lanmeno.IxnoTo.Process.Controls.FunctionControl.ViewModel;

namespace Lanmeno.IxnoTo.Process.Controls.FunctionControl
{
    /// <summary>
    /// Interaction logic for FunctionControl.xaml
    /// </summary>
    public partial class FunctionControl : UserControl
    {
        private ControlViewModel viewModel;
        private MainViewController mainViewController;

        public FunctionControl()
        {
            InitializeComponent();
        }

        public FunctionControl(MainViewController controller)
            : this()
        {
            // The view model is built before the controller is stored. The click handlers use
            // mainViewController, which stays null when only the parameterless constructor runs.
            this.ShowFunctions(controller);
            this.mainViewController = controller;
            // Restores the saved order. Tab 0 holds the category view and tab 1 the sorted list.
            // Any other value checks no button and leaves the tab as it is.
            switch (this.mainViewController.FunctionsOrder)
            {
                case SortOrder.Category:
                    // Setting IsChecked from code raises no Click, so the sort and tab are applied
                    // here directly.
                    this.OrderCat.IsChecked = true;
                    this.functionsTabControl.SelectedIndex = 0;
                    break;
                case SortOrder.Ascending:
                    this.OrderAlph.IsChecked = true;
                    ChangeSortDirection(this.Resources["sortedFunctions"] as CollectionViewSource, true);
                    this.functionsTabControl.SelectedIndex = 1;
                    break;
                case SortOrder.Descending:
                    this.OrderRAlph.IsChecked = true;
                    ChangeSortDirection(this.Resources["sortedFunctions"] as CollectionViewSource, false);
                    this.functionsTabControl.SelectedIndex = 1;
                    break;
            }
        }

        /// <summary>
        /// Shows functions for given controller
        /// </summary>
        /// <param name="controller">View controller</param>
        public void ShowFunctions(MainViewController controller)
        {
            this.viewModel = new ControlViewModel(controller);
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Displays a tree view
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void DisplayTreeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The list's sort description is kept, so switching back to A-Z or Z-A only changes
            // direction if needed.
            this.functionsTabControl.SelectedIndex = 0;
            this.mainViewController.FunctionsOrder = SortOrder.Category;
        }

        /// <summary>
        /// Displays a list of functions sorted in ascending order
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void DisplayAscendingListRadioButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeSortDirection(this.Resources["sortedFunctions"] as CollectionViewSource, true);
            this.functionsTabControl.SelectedIndex = 1;
            this.mainViewController.FunctionsOrder = SortOrder.Ascending;
        }

        /// <summary>
        /// Displays a list of functions sorted in descending order
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void DisplayDescendingListRadioButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeSortDirection(this.Resources["sortedFunctions"] as CollectionViewSource, false);
            this.functionsTabControl.SelectedIndex = 1;
            this.mainViewController.FunctionsOrder = SortOrder.Descending;
        }

        /// <summary>
        /// Sorts the source by text in the given direction, unless it is already sorted that way
        /// </summary>
        private static void ChangeSortDirection(CollectionViewSource source, bool ascending)
        {
            // Exactly one description in the requested direction means nothing changes. This
            // avoids clearing and re-adding, which would refresh the view twice.
            if (source.SortDescriptions.Count == 1)
            {
                SortDescription sortCriterion = source.SortDescriptions[0];
                if ((sortCriterion.Direction == ListSortDirection.Ascending && ascending) ||
                    (sortCriterion.Direction == ListSortDirection.Descending && !ascending))
                {
                    return;
                }
            }

            source.SortDescriptions.Clear();
            // Items must expose a "Text" property; the list also displays it.
            source.SortDescriptions.Add(new SortDescription("Text", ascending
                ? ListSortDirection.Ascending
                : ListSortDirection.Descending)
            );
        }

        /// <summary>
        /// Clear search box if Esc key is pressed
        /// </summary>
        private void searchFunctionTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // viewModel is null if ShowFunctions was never called.
            if (viewModel != null && e.Key == Key.Escape)
                viewModel.SearchText = "";
        }

        /// <summary>
        /// Raised by the "x" border beside the search box.
        /// </summary>
        private void ClearSearchClick(object sender, RoutedEventArgs e)
        {
            if (viewModel == null) return;
            viewModel.SearchText = "";
        }
    }
}
