using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanmeno.Beltaro.TestRunner.Api.Domain.Results;
using Lanmeno.IxnoTo.Api.TestExplorer;
using Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.Converters;
using Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.TestExplorerControl
{
    /// <summary>
    /// The test projects of the solution with their folders and tests, and the state of each test
    /// in the last run. It runs the tests the user asks for.
    /// </summary>
    internal sealed class TestExplorerControl : UserControl
    {
        private readonly MainViewController controller;
        private readonly TreeView tree = new();
        private readonly Dictionary<string, BaseViewModel> viewModels = [];

        public TestExplorerControl(MainViewController controller)
        {
            this.controller = controller;

            var item = new FrameworkElementFactory(typeof(TextBlock));
            item.SetBinding(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0} ({1})",
                Bindings = { new Binding(nameof(BaseViewModel.Name)), new Binding(nameof(BaseViewModel.State)) }
            });
            tree.ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(BaseViewModel.Children)), VisualTree = item };
            Content = tree;

            controller.UIController.SolutionOpened += path => Refresh();
            controller.UIController.SolutionClosed += (name, path) => Refresh();
            controller.UIController.TestExplorerItemsChanged += (update, domainItem) => Refresh();
            controller.UIController.TestRunRequestedForSelectedItem += RunTestsAsync;
        }

        /// <summary>
        /// True while tests run.
        /// </summary>
        public bool IsBusy { get; private set; }

        private void Refresh()
        {
            viewModels.Clear();
            var solution = controller.UIController.CurrentSolution?.DomainItem;
            tree.ItemsSource = solution == null ? null : Sorted(solution.GetDescendantsOfType<Domain.TestProject>().Select(Create));
        }

        private BaseViewModel Create(Domain.DomainItem item)
        {
            BaseViewModel viewModel = item switch
            {
                Domain.TestProject testProject => new TestProjectViewModel(testProject),
                Domain.Folder folder => new TestFolderViewModel(folder),
                _ => new TestViewModel((Domain.ProcessBase)item)
            };

            if (item is Domain.ItemContainer container)
            {
                foreach (var child in Sorted(container.Items.Where(i => i is Domain.Folder or Domain.ProcessBase).Select(Create)))
                    viewModel.Children.Add(child);
            }

            viewModels[viewModel.Id] = viewModel;
            return viewModel;
        }

        private static List<BaseViewModel> Sorted(IEnumerable<BaseViewModel> items) => items.Order(new ViewModelComparer()).ToList();

        private async System.Threading.Tasks.Task RunTestsAsync(string selectedItemId)
        {
            var solution = controller.UIController.CurrentSolution.DomainItem;
            var selectedItem = controller.UIController.Get(selectedItemId);
            var testRunner = new TestRunnerManager(controller.Context, controller.UIController.GetPackagesInUse);

            testRunner.TestStarted += (sender, e) => Dispatcher.BeginInvoke(() => SetState(e.TestId, State.Busy));
            testRunner.TestCompleted += (sender, e) => Dispatcher.BeginInvoke(() => SetState(e.TestId, e.Result.Outcome == TestOutcome.Passed ? State.CurrentPassed : State.CurrentFailed));

            IsBusy = true;
            try
            {
                // The solution itself selected runs every test.
                await testRunner.RunTestsAsync(solution, selectedItem?.DomainItem is Domain.Solution ? null : selectedItem?.QualifiedPath);
            }
            finally
            {
                IsBusy = false;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        private void SetState(string id, State state)
        {
            if (viewModels.TryGetValue(id, out var viewModel))
                viewModel.State = state;
        }
    }
}
