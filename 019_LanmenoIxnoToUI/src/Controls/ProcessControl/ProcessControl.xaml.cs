/*
 * Code-behind for a tree-list view of one process's functions. It sets up a view model, shows or
 * hides a debug statistics column when debug mode changes, and keeps every row's line as wide as
 * the widest row content. Widths are refreshed after load, after Functions changes, after expand
 * or collapse, and after a rename: each row's name line and adorners are measured, then all rows
 * and the outer scroll content are sized. A timer set to the system double-click time tells a slow
 * second click on a selected name, which starts renaming, apart from a double-click, which opens a
 * referenced process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.IxnoTo.Api.Controls.TreeListView;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Windows.EmptyEventAnimation;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;

using GridViewColumn = System.Windows.Controls.GridViewColumn;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl
{
    /// <summary>
    /// Interaction logic for ProcessControl.xaml
    /// </summary>
    internal partial class ProcessControl : UserControl, IDisposable
    {
        /// <summary>
        /// Extra width added to the scroll content on top of the measured line width, the
        /// breakpoint column and the statistics column.
        /// </summary>
        private const int TreeListColumnGap = 32;

        /// <summary>
        /// Third column of the "viewColumns" resource. It is 120 wide in debug mode and 0
        /// otherwise, and its width counts toward the scroll content width.
        /// </summary>
        private GridViewColumn treeListDebugStatisticsColumn;
        /// <summary>
        /// Width of the first "viewColumns" column, read once during construction and added to the
        /// scroll content width.
        /// </summary>
        private double breakpointColumnWidth;
        /// <summary>
        /// Widest row content found by the last refresh. ResizeProcessLines uses it as the smallest
        /// allowed row width.
        /// </summary>
        private double lineWidth;

        private readonly ControlVM viewModel;
        private readonly ProcessBase process;
        private readonly MainViewController controller;
        /// <summary>
        /// Selected item captured on mouse-down. It is recorded only when the click lands on a
        /// rename-capable item's name text while the tree has keyboard focus; otherwise it is null.
        /// The timer tick compares it with the current selection.
        /// </summary>
        private object selectedItemBeforeClick;
        /// <summary>
        /// Item currently in rename mode, or null. Only one item is edited at a time.
        /// </summary>
        private IInPlaceNameEditorItem nameEditedItem;
        private readonly DispatcherTimer singleClickTimer;
        /// <summary>
        /// Starts as Disposable.Empty, so Dispose and repeated loads can dispose it without a null
        /// check.
        /// </summary>
        private IDisposable functionChangeSubscription;

        public ProcessControl(MainViewController controller, ProcessBase process, ProcessControlDockContent dockContent)
        {
            this.process = process;
            this.controller = controller;
            this.ProcessControlDockContent = dockContent;

            // The view model becomes the DataContext before InitializeComponent, so XAML bindings
            // find it when they are created.
            viewModel = new ControlVM(controller, this.process);
            DataContext = viewModel;

            InitializeComponent();
            RegisterDebugEvents();
            // The column lookups use FindResource on the XAML-declared "viewColumns", so they run
            // after InitializeComponent. SetControlVisibility needs the statistics column already
            // assigned.
            InitializeBreakpointColumnWidth();
            InitializeDebugStatisticsColumn();
            SetControlVisibility(this.controller.IsDebugging);

            // A tick means no second click arrived within the double-click time after a release.
            singleClickTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(UIHelpers.GetMouseDoubleClickTime()) };
            singleClickTimer.Tick += SingleClickTimer_Tick;
            functionChangeSubscription = Disposable.Empty;

            // Opens the empty-event animation only for an Event process with no content, and only
            // when the controller's popup flag is set.
            AnimationPopupHandler.OpenAnimation(this.process is Event && this.controller.ShowBlankSlateServiceEventPopup && viewModel.IsEventEmpty,
                (owner) => new EmptyEventAnimationWindow(this.controller) { Owner = owner });
        }

        public ProcessControlDockContent ProcessControlDockContent { get; }

        public void Dispose()
        {
            DeregisterDebugEvents();
            viewModel.Dispose();
            functionChangeSubscription.Dispose();
        }

        internal void SetFocus()
        {
            ProcessControlDockContent.IsActive = true;
            // Focus is queued at ContextIdle priority, so it runs after pending higher-priority
            // dispatcher work.
            Dispatcher.BeginInvoke(new Action(() => processTreeListView.Focus()), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        internal void EnterDebugMode(IProcessThreadInfo threadInfo = null)
        {
            // Discards any rename in progress without applying it.
            StopEditingName(false);
            viewModel.RefreshPlaceHolderAdorners(processTreeListView, false);
            SetControlVisibility(true);
            // Thread info is optional. The controller's debug-mode event passes none, so only
            // explicit callers push thread state into the functions.
            if (threadInfo != null)
                UpdateDebugState(process.Functions, threadInfo);
        }

        internal void ExitDebugMode()
        {
            viewModel.RefreshPlaceHolderAdorners(processTreeListView, true);
            SetControlVisibility(false);
        }

        /// <summary>
        /// Walks the function tree depth-first. Each function receives the thread info, then the
        /// functions of each of its execution paths are visited recursively.
        /// </summary>
        private void UpdateDebugState(IEnumerable<Function> functions, IProcessThreadInfo threadInfo)
        {
            foreach (var function in functions)
            {
                function.ProcessDebugThreadInfo(threadInfo);

                foreach (var executionPath in function.ExecutionPaths)
                    UpdateDebugState(executionPath.Functions, threadInfo);
            }
        }

        public void SelectItemNode(UIItem item)
        {
            if (item == null)
                return;

            // Expands every ancestor up to, but not including, the owning ProcessBase, so the item
            // is reachable. UpdateLayout then applies the expansion before focus moves to the
            // tree.
            var parent = item.Parent;
            while (parent != null && !(parent is ProcessBase))
            {
                parent.IsExpanded = true;
                parent = parent.Parent;
            }

            item.IsSelected = true;
            processTreeListView.UpdateLayout();
            processTreeListView.Focus();
        }

        private void SetControlVisibility(bool debugMode)
        {
            if (debugMode)
            {
                treeListDebugStatisticsColumn.Width = 120;
            }
            else
            {
                treeListDebugStatisticsColumn.Width = 0;
            }
            // The scroll content width includes this column, so the tree's size handling is rerun
            // and line widths are recomputed.
            TriggerTreeListViewResize();
        }

        private void TriggerTreeListViewResize()
        {
            // Reports a width-only change, using the tree's Width and Height properties as the new
            // size, and passes it straight to OnRenderSizeChanged.
            var info = new SizeChangedInfo(processTreeListView, new Size(processTreeListView.Width, processTreeListView.Height), true, false);
            processTreeListView.OnRenderSizeChanged(info);

            RefreshProcessLineWidth();
        }

        private void InitializeBreakpointColumnWidth()
        {
            var columns = FindResource("viewColumns") as GridViewColumnCollection;
            breakpointColumnWidth = columns[0].Width;
        }

        private void InitializeDebugStatisticsColumn()
        {
            var columns = FindResource("viewColumns") as GridViewColumnCollection;
            treeListDebugStatisticsColumn = columns[2];
        }

        private void RefreshProcessLineWidth()
        {
            var listItemScrollViewers = GetListItemScrollViewers();
            // When no row has a ready scroll viewer, lineWidth and the content width keep their
            // previous values.
            if (listItemScrollViewers.Any())
            {
                // Example: row A has a NameLine of 180 and no adorners, giving 180; row B has a
                // NameLine of 150 and a widest adorner of 200, giving 209. So lineWidth is 209,
                // and in debug mode with a 24-wide first column the content width is 209 + 24 +
                // 120 + 32 = 385.
                lineWidth = listItemScrollViewers.Select(GetActualContentWidth).Max();
                ResizeProcessLines();
                ScrollViewerContent.Width = lineWidth + breakpointColumnWidth + treeListDebugStatisticsColumn.Width + TreeListColumnGap;
            }
        }

        private void ResizeProcessLines()
        {
            var listItemScrollViewers = GetListItemScrollViewers();
            if (listItemScrollViewers.Any())
            {
                // Rows never become narrower than the first row's viewer. With lineWidth 209 and a
                // first viewer 300 wide, every Row is set to 300.
                var calculatedLineWidth = Math.Max(lineWidth, listItemScrollViewers.First().ActualWidth);
                foreach (var scrollViewer in listItemScrollViewers)
                    ((FrameworkElement)scrollViewer.FindName("Row")).Width = calculatedLineWidth;
            }
        }

        private IEnumerable<ScrollViewer> GetListItemScrollViewers()
        {
            // Drops rows whose template parts are not available yet, so callers see only
            // measurable rows.
            return processTreeListView.GetAllItemContainers(true).Select(GetScrollViewer).Where(s => s != null);
        }

        private ScrollViewer GetScrollViewer(TreeListViewItem treeViewItem)
        {
            // Returns null at each stage a row is not ready: no template, no PART_Header
            // presenter, or a header with fewer than two visual children.
            if (treeViewItem.Template == null)
                return null;

            var header = (GridViewRowPresenter)treeViewItem.Template.FindName("PART_Header", treeViewItem);
            if (header == null)
                return null;

            DependencyObject child;

            try
            {
                // The header's second visual child is the name scope of the second column's cell
                // template, where the element named ScrollViewer is found.
                child = VisualTreeHelper.GetChild(header, 1);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            return (ScrollViewer)header.Columns[1].CellTemplate.FindName("ScrollViewer", (FrameworkElement)child);
        }

        private double GetActualContentWidth(ScrollViewer itemScrollViewer)
        {
            var nameLineWidth = ((FrameworkElement)itemScrollViewer.FindName("NameLine")).ActualWidth;

            var row = (FrameworkElement)itemScrollViewer.FindName("Row");
            var adornerLayer = AdornerLayer.GetAdornerLayer(row).GetAdorners(row);
            // GetAdorners gives null when the row has no adorners, which counts as 0. Otherwise
            // the value is the widest adorner's ActualWidth plus 9.
            var adornerLayerWidth = adornerLayer == null ? 0 : adornerLayer.Max(a => a.ActualWidth) + 9;
            return Math.Max(nameLineWidth, adornerLayerWidth);
        }

        private void ProcessTreeListView_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.TreeListView = processTreeListView;
            viewModel.HorizontalScrollOffsetFunc = () => MainScrollViewer.HorizontalOffset;

            // Adorners and widths are handled only when there are functions. The flag passed is
            // the opposite of the debugging state, matching the values used on debug mode entry
            // and exit.
            if (!viewModel.FunctionsEmpty)
            {
                viewModel.RefreshPlaceHolderAdorners(processTreeListView, !viewModel.IsDebugging);
                RefreshProcessLineWidth();
            }

            // Any earlier subscription is disposed before the new one is made, so reloading leaves
            // a single subscription. Every change notification named Functions queues a width
            // refresh and rewires expand and collapse handlers for the current containers.
            functionChangeSubscription.Dispose();
            functionChangeSubscription = controller.UIController.AllPropertyChanges.Where(args => args.PropertyName == nameof(ProcessBase.Functions)).Subscribe(args =>
            {
                // Invoke always on the UI thread to make sure the scroll viewers are reset
                Dispatcher.BeginInvoke(new Action(RefreshProcessLineWidth), DispatcherPriority.Input);
                RegisterExpandedEvents();
            });

            RegisterExpandedEvents();

            // Removing before adding keeps exactly one SizeChanged handler across repeated loads.
            processTreeListView.SizeChanged -= ProcessTreeListView_SizeChanged;
            processTreeListView.SizeChanged += ProcessTreeListView_SizeChanged;
            Dispatcher.BeginInvoke(new Action(ResizeProcessLines), DispatcherPriority.Input);
        }

        private void RegisterExpandedEvents()
        {
            // Detaching from every container first keeps one handler per container when this
            // method runs again.
            var processesBaseItemContainers = processTreeListView.GetAllItemContainers(false);
            foreach (TreeViewItem containerItem in processesBaseItemContainers)
            {
                containerItem.Expanded -= TreeListViewItem_ExpandedToggled;
                containerItem.Collapsed -= TreeListViewItem_ExpandedToggled;
            }

            foreach (TreeViewItem containerItem in processesBaseItemContainers)
            {
                containerItem.Expanded += TreeListViewItem_ExpandedToggled;
                containerItem.Collapsed += TreeListViewItem_ExpandedToggled;
            }
        }

        private void TreeListViewItem_ExpandedToggled(object sender, RoutedEventArgs e)
        {
            // Queued at Input priority, so widths are measured after the expand or collapse
            // handling finishes.
            Dispatcher.BeginInvoke(new Action(RefreshProcessLineWidth), DispatcherPriority.Input);
        }

        private void ProcessTreeListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeProcessLines();
        }

        private void ProcessTreeListView_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 starts a rename only when the selection is a Function.
            if (e.Key == Key.F2)
            {
                if (processTreeListView.SelectedItem is Function selectedFunction)
                    StartEditingName(selectedFunction);
            }
        }

        private void ProcessTreeListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Make sure the clicked item is selected so the menu items act on the correct item.
            var clickedItem = UIHelpers.FindParent<TreeListViewItem>(e.OriginalSource as DependencyObject);
            if (clickedItem != null)
            {
                clickedItem.IsSelected = true;
                clickedItem.Focus();
                // Marks the press handled after selecting the clicked item, so it is not handled
                // further.
                e.Handled = true;

                // Reset read mode, as the right-click interaction is likely to change functions in the process
                if (process.Id == controller.ReadModeProcessId)
                    controller.ResetReadModeProcessId();
            }
        }

        private void ProcessTreeListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Stopping the timer cancels a rename that an earlier click would have started.
            singleClickTimer.Stop();

            if (processTreeListView.IsKeyboardFocusWithin)
                selectedItemBeforeClick = mouseButtonEventArgs.OriginalSource is FrameworkElement clickedElement && clickedElement.Name == "ItemNameTextBlock" && clickedElement.DataContext is IInPlaceNameEditorItem ? processTreeListView.SelectedItem : null;
            else
                selectedItemBeforeClick = null;

            // Reset read mode, as the mouse click interaction is likely to change functions in the process
            if (process.Id == controller.ReadModeProcessId)
                controller.ResetReadModeProcessId();
        }

        private void ProcessTreeListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Every left release starts the timer; a double-click stops it before it ticks.
            singleClickTimer.Start();
        }

        private void ProcessTreeListView_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Uses the new value if it is a Function, otherwise the tree's selected UIItem. A
            // DummyItem selection clears the current object.
            var newSelectedItem = e.NewValue as Function ?? (processTreeListView.SelectedItem as UIItem);
            controller.UIController.CurrentObject = newSelectedItem is DummyItem ? null : newSelectedItem;
        }

        private void toggleButton_DoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Marking expander double-clicks handled keeps them from reaching the tree's
            // double-click handler.
            mouseButtonEventArgs.Handled = true;
        }

        private void ProcessTreeListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            singleClickTimer.Stop();
            // Clears the captured item, so the double-click does not also start a rename.
            selectedItemBeforeClick = null;

            if (sender != processTreeListView)
                return;

            if (!(processTreeListView.SelectedItem is Function selectedFunction))
                return;

            // Only a selected Function that runs a valid referenced process opens that process's
            // designer and makes it the current object.
            if (selectedFunction.IsRunProcessFunction(out IProcessReference processReference))
            {
                if (processReference != null && processReference.IsValid)
                {
                    var processBase = controller.UIController.Get(processReference.Id) as ProcessBase;
                    controller.UIController.CurrentObject = processBase;
                    controller.MainView.GetProcessDesignerAndSetIfNotExists(processBase);
                }
            }
        }

        private void SingleClickTimer_Tick(object sender, EventArgs e)
        {
            singleClickTimer.Stop();
            // Starts renaming only when the same Function stayed selected through the click, which
            // means a click on a name that was already selected.
            if (processTreeListView.SelectedItem is Function selectedFunction && selectedFunction == selectedItemBeforeClick)
                StartEditingName(selectedFunction);
        }

        private void NameEditorTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the editor appears, its whole text is selected and focused, so typing replaces
            // the name.
            if ((bool)e.NewValue)
            {
                (sender as TextBox).SelectionStart = 0;
                (sender as TextBox).SelectionLength = (sender as TextBox).Text.Length;
                (sender as TextBox).Focus();
            }
        }

        private void NameEditorTextBox_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            StopEditingName(true);
        }

        private void NameEditorTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter applies the edit and Escape discards it.
            if (e.Key == Key.Enter)
            {
                StopEditingName(true);
            }
            else if (e.Key == Key.Escape)
            {
                StopEditingName(false);
            }
        }

        private void StartEditingName(IInPlaceNameEditorItem item)
        {
            // Does nothing while debugging. Calling it again for the item already being edited
            // does nothing, while choosing a different item cancels the current edit without
            // applying it.
            if (!controller.ComponentDebugController.IsDebugging)
            {
                if (nameEditedItem != null && nameEditedItem.IsEditingName)
                {
                    if (nameEditedItem == item)
                        return;

                    StopEditingName(false);
                }

                nameEditedItem = item;
                nameEditedItem.IsEditingName = true;
            }
        }

        private void StopEditingName(bool applyChange)
        {
            if (nameEditedItem != null)
            {
                // The edit is applied only when asked and when the name utility accepts it. An
                // invalid name is dropped silently, but editing still ends. A successful rename
                // re-measures widths because the name line can change size.
                if (applyChange && Resolver.Get<INameUtility>().IsNameValid(nameEditedItem.EditedName, out string _))
                {
                    nameEditedItem.Name = nameEditedItem.EditedName;
                    RefreshProcessLineWidth();
                }

                nameEditedItem.IsEditingName = false;
                nameEditedItem = null;
            }
        }

        /// <summary>
        /// Overload taking focus-change arguments; it also applies the edit.
        /// </summary>
        private void NameEditorTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StopEditingName(true);
        }

        private void processTreeListView_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Leaving the tree during a drag clears drag-drop adorners on every container.
            viewModel.ClearDragDropAdorners(processTreeListView.GetAllItemContainers(false), false, null);
        }

        private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the tree's selection and the captured rename target, then makes the clicked
            // element's UIItem the current object.
            if (processTreeListView.SelectedItem != null)
                processTreeListView.DeselectAllNodes();
            selectedItemBeforeClick = null;

            if ((sender as FrameworkElement)?.DataContext is UIItem uiItem)
                controller.UIController.CurrentObject = uiItem;
        }

        private void RegisterDebugEvents()
        {
            // Paired with DeregisterDebugEvents in Dispose, so the controller stops calling into a
            // disposed control.
            controller.DebugModeEntered += Controller_DebugModeEntered;
            controller.DebugModeExited += Controller_DebugModeExited;
        }

        private void DeregisterDebugEvents()
        {
            controller.DebugModeEntered -= Controller_DebugModeEntered;
            controller.DebugModeExited -= Controller_DebugModeExited;
        }

        private void Controller_DebugModeEntered(object sender, EventArgs e)
        {
            // This path passes no thread info, so only the column and adorners change.
            EnterDebugMode();
        }

        private void Controller_DebugModeExited(object sender, EventArgs e)
        {
            ExitDebugMode();
        }

        private void FunctionInput_MouseDoubleclick(object sender, MouseButtonEventArgs e)
        {
            // Parameter editors open only for an Api.Model.Process; other ProcessBase kinds ignore
            // the double-click.
            if (process is Api.Model.Process)
                controller.UIController.OpenProcessParameterEditor(viewModel.Parameters, "Edit Parameter Fields");
        }

        private void FunctionOutput_MouseDoubleclick(object sender, MouseButtonEventArgs e)
        {
            if (process is Api.Model.Process)
                controller.UIController.OpenProcessParameterEditor(viewModel.Result, "Edit Result Fields");
        }
    }
}
