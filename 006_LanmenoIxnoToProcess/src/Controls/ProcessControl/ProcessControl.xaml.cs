/*
 * A WPF control that shows a process's functions in a tree list view, keeps every row as wide as
 * the widest row, switches columns for debug mode and handles inline renaming of items. The
 * constructor builds the view model, hooks debug mode events and looks up XAML columns. The Loaded
 * handler then adds Rx subscriptions and expand or collapse handlers, and these refresh widths
 * later through the dispatcher. Row width comes from each item's scroll viewer and adorners, and
 * the largest value is applied to every row and to the outer content. Renaming uses a timer set to
 * the double-click time, so a double-click can cancel a slow single click. Dispose undoes the
 * debug hooks and subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.Specialized;
using Lanmeno.IxnoTo.API.Controls.TreeListView;
using Lanmeno.IxnoTo.API.Debug.DebugHost;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Controls.ProcessControl.Helpers;
using Lanmeno.IxnoTo.Process.Windows.EmptyEventAnimation;
using Lanmeno.Beltaro.Components.Standard;
using Lanmeno.Beltaro.Common.SDK.Interfaces;
using Lanmeno.Beltaro.Common.UI.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.Process.Controls.ProcessControl
{
    /// <summary>
    /// Interaction logic for ProcessControl.xaml.
    /// </summary>
    public partial class ProcessControl : UserControl, IDisposable
    {
        /// <summary>
        /// Extra width added to the outer content after the row and column widths are summed in
        /// RefreshProcessLineWidth.
        /// </summary>
        private const int treeListColumnGap = 32;

        /// <summary>
        /// Live reference to the column at index 2 of the "viewColumns" resource, so setting its
        /// Width resizes the shown column.
        /// </summary>
        private GridViewColumn treeListDebugStatisticsColumn;
        private double breakpointColumnWidth;
        /// <summary>
        /// Widest measured row content, written by RefreshProcessLineWidth and read by
        /// ResizeProcessLines.
        /// </summary>
        private double lineWidth;

        private ControlVM viewModel;
        private ProcessBase process;
        private MainViewController controller;

        /// <summary>
        /// Item that was selected when a left click landed on an editable name; the timer tick
        /// edits only if the selection still equals it.
        /// </summary>
        object selectedItemBeforeClick;
        /// <summary>
        /// Item whose name editor is open, or null when nothing is being edited.
        /// </summary>
        private IInPlaceNameEditorItem nameEditedItem;
        /// <summary>
        /// One-shot timer: it is stopped on every tick, and its interval is the system double-click
        /// time.
        /// </summary>
        private DispatcherTimer singleClickTimer;
        /// <summary>
        /// Created here and filled in the Loaded handler; Dispose disposes and clears them.
        /// </summary>
        private List<IDisposable> rxSubscriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessControl"/> class.
        /// </summary>
        /// <param name="controller">The main view controller.</param>
        /// <param name="process">The process to be controlled.</param>
        /// <param name="dockContent">The dock content that contains this process control.</param>
        public ProcessControl(MainViewController controller, ProcessBase process, ProcessControlDockContent dockContent)
        {
            this.process = process;
            this.controller = controller;
            ProcessControlDockContent = dockContent;

            // The DataContext is set before InitializeComponent, so XAML bindings see the view
            // model when the elements are created.
            viewModel = new ControlVM(controller, this.process);
            DataContext = viewModel;
            InitializeComponent();
            HandleDebugEvents(true);
            // Both lookups use FindResource, so they must run after InitializeComponent has loaded
            // the XAML resources.
            InitializeBreakpointColumnWidth();
            InitializeDebugStatisticsColumn();

            // Needs treeListDebugStatisticsColumn, which is set by the call just above.
            SetControlVisibility(this.controller.DebugMode);

            singleClickTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(UIHelpers.GetMouseDoubleClickTime())
            };
            singleClickTimer.Tick += SingleClickTimer_Tick;

            rxSubscriptions = new List<IDisposable>();

            // The popup is requested only for an Event with no content, and only when the
            // controller's setting allows it.
            AnimationPopupHandler.OpenAnimation(
                this.process is Event && this.controller.ShowBlankSlateServiceEventPopup && viewModel.IsEventEmpty,
                owner => new EmptyEventAnimationWindow(this.controller)
                {
                    Owner = owner
                }
            );
        }

        public ProcessControlDockContent ProcessControlDockContent { get; }

        public void Dispose()
        {
            // Removes the debug handlers added in the constructor, so the controller no longer
            // holds this control.
            HandleDebugEvents(false);
            viewModel.Dispose();
            rxSubscriptions.ForEach(subscription => subscription.Dispose());
            rxSubscriptions.Clear();
        }

        internal void SetFocus()
        {
            ProcessControlDockContent.IsActive = true;
            // Focus is deferred to ContextIdle so it runs after queued layout and input work.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => processTreeListView.Focus()));
        }

        internal void ConfigureForDebugMode(DebuggerInfo debuggerInfo = null)
        {
            // Reuses the debug-entered handler, which ignores its argument, so null is passed.
            debugger_DebugModeEntered(null);
            if (debuggerInfo is object)
                UpdateDebugState(process.Functions, debuggerInfo);
        }

        /// <summary>
        /// Recursive walk: each function is updated, then the functions of each of its execution
        /// paths, to any depth.
        /// </summary>
        private void UpdateDebugState(IEnumerable<Function> functions, DebuggerInfo debuggerInfo)
        {
            foreach (Function function in functions)
            {
                function.UpdateWithDebuggerInfo(debuggerInfo);
                foreach (ExecutionPath path in function.ExecutionPaths)
                    UpdateDebugState(path.Functions, debuggerInfo);
            }
        }

        /// <summary>
        /// Selects the TreeViewItem representing this UIItem.
        /// </summary>
        public void SelectItemNode(UIItem item)
        {
            if (item == null) { return; }

            // Only the direct parent is expanded; higher ancestors are left as they are.
            var parent = item.Parent;
            if (parent != null)
                parent.IsExpanded = true;

            item.IsSelected = true;
            processTreeListView.UpdateLayout();
            processTreeListView.Focus();
        }

        private void SetControlVisibility(bool debugMode)
        {
            // The statistics column is 120 wide in debug mode and 0 wide, hidden, otherwise.
            if (debugMode)
                treeListDebugStatisticsColumn.Width = 120;
            else
                treeListDebugStatisticsColumn.Width = 0;

            TriggerTreeListViewResize();
        }

        private void TriggerTreeListViewResize()
        {
            // Makes a size change with widthChanged true and passes it straight to the list, so it
            // redoes its layout for the new column width without a real resize.
            var sizeInfo = new SizeChangedInfo(processTreeListView, new Size(processTreeListView.Width, processTreeListView.Height), true, false);
            processTreeListView.OnRenderSizeChanged(sizeInfo);
            RefreshProcessLineWidth();
        }

        private void debugger_DebugModeEntered(ProcessBase processToDebug)
        {
            // Any open name editor is closed without applying, because StartEditingName refuses
            // edits while debugging.
            StopEditingName(applyChange: false);
            viewModel.RefreshPlaceHolderAdorners(processTreeListView, refreshContinueError: false);
            SetControlVisibility(debugMode: true);
        }

        private void debugger_DebugModeFinished()
        {
            viewModel.RefreshPlaceHolderAdorners(processTreeListView, refreshContinueError: true);
            SetControlVisibility(debugMode: false);
        }

        private void InitializeBreakpointColumnWidth()
        {
            // Reads the Width of the first column once; later width changes of that column are not
            // seen.
            breakpointColumnWidth = (FindResource("viewColumns") as GridViewColumnCollection)[0].Width;
        }

        private void InitializeDebugStatisticsColumn()
        {
            treeListDebugStatisticsColumn = (FindResource("viewColumns") as GridViewColumnCollection)[2];
        }

        /// <summary>
        /// Example: if lineWidth is 300, the breakpoint column 24, the statistics column 120 and
        /// the gap 32, the content width becomes 476. With no measurable rows, nothing changes.
        /// </summary>
        private void RefreshProcessLineWidth()
        {
            var itemScrollViewers = GetListItemScrollViewers();
            if (itemScrollViewers.Any())
            {
                // Max is safe here because Any has confirmed at least one scroll viewer.
                lineWidth = itemScrollViewers.Select(GetActualContentWidth).Max();
                ResizeProcessLines();

                ScrollViewerContent.Width = lineWidth + breakpointColumnWidth
                    + treeListDebugStatisticsColumn.Width + treeListColumnGap;
            }
        }

        private void ResizeProcessLines()
        {
            var itemScrollViewers = GetListItemScrollViewers();
            if (itemScrollViewers.Any())
            {
                // Rows never get narrower than the first item's visible width. So with content 200
                // wide in a 500-wide viewer, every Row gets Width 500.
                double height = Math.Max(lineWidth, itemScrollViewers.First().ActualWidth);
                foreach (ScrollViewer itemScrollViewer in itemScrollViewers)
                {
                    // The "Row" element is looked up inside the scroll viewer's name scope; the
                    // cast assumes it exists.
                    var processRow = (FrameworkElement)itemScrollViewer.FindName("Row");
                    processRow.Width = height;
                }
            }
        }

        private IEnumerable<ScrollViewer> GetListItemScrollViewers()
        {
            // Unfocusable containers are included. Those not yet templated give null and are
            // dropped by the Where.
            return processTreeListView
                .GetAllItemContainers(includeUnFocusable: true)
                .Select(GetScrollViewer)
                .Where(s => s is object);
        }

        private ScrollViewer GetScrollViewer(TreeListViewItem treeViewItem)
        {
            if (treeViewItem.Template is null)
                return null;

            var rowPresenter = (GridViewRowPresenter)treeViewItem.Template.FindName("PART_Header", treeViewItem);
            if (rowPresenter is null)
                return null;

            // Assumes the presenter's second visual child is the cell for column 1, and searches
            // that column's cell template from it.
            var border = (DependencyObject)VisualTreeHelper.GetChild(rowPresenter, 1);
            return (ScrollViewer)rowPresenter.Columns[1].CellTemplate.FindName("ScrollViewer", (FrameworkElement)border);
        }

        private double GetActualContentWidth(ScrollViewer itemScrollViewer)
        {
            double nameLineWidth = ((FrameworkElement)itemScrollViewer.FindName("NameLine")).ActualWidth;

            var processRow = (FrameworkElement)itemScrollViewer.FindName("Row");
            // A row with no adorners gives null from GetAdorners and counts as width 0.
            var adornerLayer = AdornerLayer.GetAdornerLayer(processRow);
            var innerAdorners = adornerLayer.GetAdorners(processRow);
            // The widest adorner plus 9 is compared with the name. For a name 150 wide and
            // adorners 200 wide, the result is 209.
            double backgroundBrushesWidth = 
                innerAdorners is null
                ? 0
                : innerAdorners.Max(a => a.ActualWidth) + 9;

            return Math.Max(nameLineWidth, backgroundBrushesWidth);
        }

        private void ProcessTreeListView_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.TreeListView = processTreeListView;
            // A delegate rather than a value, so the view model reads the current horizontal
            // offset whenever it needs it.
            viewModel.HorizontalScrollOffsetFunc = () => MainScrollViewer.HorizontalOffset;

            // Adorners and widths are only refreshed when there are functions to show.
            if (!viewModel.FunctionsEmpty)
            {
                viewModel.RefreshPlaceHolderAdorners(processTreeListView, refreshContinueError: !viewModel.DebugMode);
                RefreshProcessLineWidth();
            }

            // On each "Functions" change the width refresh is queued at Input priority, so new
            // containers exist before measuring. Expand handlers are then attached to the new
            // containers.
            rxSubscriptions.Add(
                controller.UIController.AllPropertyChanges
                    .Where(args => args.PropertyName == "Functions")
                    .Subscribe(args =>
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(RefreshProcessLineWidth));
                        RegisterExpandedEvents();
                    })
            );

            // A removal stops the timer, so a pending single click cannot open an editor after the
            // list has changed.
            rxSubscriptions.Add(
                controller.UIController.AllPropertyChanges
                    .Where(evt => evt.PropertyName == "Functions")
                    .Where(evt => evt.AsCollectionPropertyChangedEventArgs().EventArgs.Action == NotifyCollectionChangedAction.Remove)
                    .Subscribe(_ =>
                    {
                        singleClickTimer.Stop();
                    })
            );

            RegisterExpandedEvents();

            processTreeListView.SizeChanged += ProcessTreeListView_SizeChanged;

            // The first resize is queued so it runs after the containers have rendered.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(ResizeProcessLines));
        }

        private void RegisterExpandedEvents()
        {
            // Only focusable containers get expand handlers, unlike the width measuring, which
            // includes unfocusable ones.
            Collection<TreeListViewItem> allItems = processTreeListView.GetAllItemContainers(includeUnFocusable: false);

            foreach (var i in allItems)
            {
                var itemControl = (TreeViewItem)i;
                // Handlers are removed first so repeated calls leave each container with one
                // handler. Removing a handler that was never added does nothing.
                itemControl.Expanded -= TreeListViewItem_ExpandedToggled;
                itemControl.Collapsed -= TreeListViewItem_ExpandedToggled;
            }

            foreach (var i in allItems)
            {
                var itemControl = (TreeViewItem)i;
                itemControl.Expanded += TreeListViewItem_ExpandedToggled;
                itemControl.Collapsed += TreeListViewItem_ExpandedToggled;
            }
        }

        private void TreeListViewItem_ExpandedToggled(object sender, RoutedEventArgs e)
        {
            // Deferred so the shown or hidden children are laid out before widths are measured.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(RefreshProcessLineWidth));
        }

        private void ProcessTreeListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeProcessLines();
        }

        private void ProcessTreeListView_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 opens inline editing for a selected Function.
            if (e.Key == Key.F2 && processTreeListView.SelectedItem is Function function)
                StartEditingName(function);
        }

        private void ProcessTreeListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element. A click outside every item is left unhandled.
            var treeViewItem = UIHelpers.FindParent<TreeListViewItem>(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
                // The item is selected and focused by hand, and the event is marked handled so the
                // tree does not process the press further.
                e.Handled = true;

                if (process.Id == controller.ReadModeProcessId)
                    controller.ResetReadModeProcessId();
            }
        }

        // User is about to single-click an already selected name, prompting inline name editing (after a small delay)
        private void ProcessTreeListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Cancels a single click still pending from an earlier press.
            singleClickTimer.Stop();

            // The old selection is recorded only for a click on an editable name while the tree
            // has focus. A click that selects a different item then fails the tick's comparison,
            // so only a second click on the selected item edits it.
            if (processTreeListView.IsKeyboardFocusWithin && mouseButtonEventArgs.OriginalSource is FrameworkElement source && source.Name == "ItemNameTextBlock" && source.DataContext is IInPlaceNameEditorItem)
                selectedItemBeforeClick = processTreeListView.SelectedItem;
            else
                selectedItemBeforeClick = null;

            if (process.Id == controller.ReadModeProcessId)
                controller.ResetReadModeProcessId();
        }

        // Start the single-click timer; a following double-click stops it before inline name editing begins
        private void ProcessTreeListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Every release starts the timer; the tick decides whether editing starts.
            singleClickTimer.Start();
        }

        private void ProcessTreeListView_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Uses the new value when it is a Function, otherwise the tree's selection. A
            // DummyItem becomes a null current object.
            UIItem function = e.NewValue as Function;
            if (function == null)
                function = processTreeListView.SelectedItem as UIItem;

            UIItem uiItem = function;

            controller.UIController.CurrentObject = (uiItem is DummyItem) ? null : uiItem;
        }

        private void toggleButton_DoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Marking the event handled stops a toggle button double-click from routing further.
            mouseButtonEventArgs.Handled = true;
        }

        private void ProcessTreeListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // A double-click cancels the pending single-click edit and its recorded item.
            singleClickTimer.Stop();
            selectedItemBeforeClick = null;

            // Ignores double-clicks raised by other senders.
            if (sender != processTreeListView)
                return;

            // A valid run-process reference opens the referenced process in its designer, which is
            // created if it doesn't exist yet.
            if (processTreeListView.SelectedItem is Function function &&
                function.IsRunProcessFunction(out RunProcessDesigner designer) &&
                designer.Process is IProcessReference processReference &&
                processReference.IsValid)
            {
                var processToOpen = controller.UIController.Get(processReference.Id.ToString("N")) as ProcessBase;
                controller.UIController.CurrentObject = processToOpen;
                controller.MainView.GetProcessDesignerAndSetIfNotExists(processToOpen);
            }
        }

        // After click timer expires, we know it was a valid single-click, therefore the user is after inline name editing
        private void SingleClickTimer_Tick(object sender, EventArgs e)
        {
            singleClickTimer.Stop();
            // Edits only if the selection is unchanged since the mouse-down; a null recorded item
            // never matches.
            if (processTreeListView.SelectedItem is Function function && function == selectedItemBeforeClick)
                StartEditingName(function);
        }

        // When Visible is changed to True and we have an in-place name editor open, select the text ready for typing
        private void NameEditorTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the editor becomes visible, all its text is selected and focused, so typing
            // replaces the name.
            if ((bool)e.NewValue)
            {
                (sender as TextBox).SelectionStart = 0;
                (sender as TextBox).SelectionLength = (sender as TextBox).Text.Length;
                (sender as TextBox).Focus();
            }
        }

        // Apply name change to the item being edited as it will now be closing
        private void NameEditorTextBox_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus commits the edit, as Return does.
            StopEditingName(applyChange: true);
        }

        // Handle key presses to action in-place name editing
        private void NameEditorTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return commits and Escape discards, both on key release.
            if (e.Key == Key.Return)
            {
                StopEditingName(applyChange: true);
            }
            else if (e.Key == Key.Escape)
            {
                StopEditingName(applyChange: false);
            }
        }


        // Starts editing the name of the provided item
        private void StartEditingName(IInPlaceNameEditorItem item)
        {
            // When in Live Debug mode, do not allow name editing
            if (!controller.DebugController.DebugMode)
            {
                // If already editing an item's name
                if (nameEditedItem != null && nameEditedItem.IsEditingName)
                {
                    // Asking to edit the item already being edited does nothing. Any other open
                    // editor is closed without applying.
                    if (nameEditedItem == item)
                    {
                        // Currently being edited already, do nothing
                        return;
                    }

                    // Close name editor on previous item
                    StopEditingName(applyChange: false);
                }

                // Save reference to item presently being edited
                nameEditedItem = item;

                // Start editing using new item
                nameEditedItem.IsEditingName = true;
            }
        }

        // Stops editing the name of the item currently being edited and optionally applies the name change
        private void StopEditingName(bool applyChange)
        {
            if (nameEditedItem != null)
            {
                // An invalid name is dropped, but the editor still closes. A valid name changes
                // the text width, hence the refresh.
                if (applyChange && Names.IsNameValid(nameEditedItem.EditedName, false))
                {
                    // Apply name change to item and refresh line width to reflect change
                    nameEditedItem.Name = nameEditedItem.EditedName;
                    RefreshProcessLineWidth();
                }

                // Close name editor on item
                nameEditedItem.IsEditingName = false;
                // Getting rid of reference to item as we are no longer editing its name
                nameEditedItem = null;
            }
        }



        private void NameEditorTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same commit as the RoutedEventArgs overload.
            StopEditingName(applyChange: true);
        }

        private void processTreeListView_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Removes drag-drop adorners from focusable containers while keeping the current one.
            viewModel.ClearDragDropAdorners(processTreeListView.GetAllItemContainers(includeUnFocusable: false), clearCurrentAdorner: false, except: null);
        }

        private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the selection and the recorded item, so a pending tick cannot start editing,
            // then makes the pressed item current.
            if (processTreeListView.SelectedItem != null)
                processTreeListView.DeselectAllNodes();

            selectedItemBeforeClick = null;

            if ((sender as FrameworkElement)?.DataContext is UIItem uiItem)
                controller.UIController.CurrentObject = uiItem;
        }


        private void HandleDebugEvents(bool add)
        {
            if (add)
            {
                // Added in the constructor and removed in Dispose; the two calls must stay paired.
                controller.DebugController.DebugModeEntered += debugger_DebugModeEntered;
                controller.DebugController.DebugModeFinished += debugger_DebugModeFinished;
            }
            else
            {
                controller.DebugController.DebugModeEntered -= debugger_DebugModeEntered;
                controller.DebugController.DebugModeFinished -= debugger_DebugModeFinished;
            }
        }

        private void FunctionInput_MouseDoubleclick(object sender, MouseButtonEventArgs e)
        {
            // The input field editor opens only for API.Model.Process, not for other ProcessBase
            // kinds such as Event.
            if (process is API.Model.Process)
                controller.UIController.OpenCustomTypeEditor(viewModel.Input, "Edit Parameter Fields");
        }

        private void FunctionOutput_MouseDoubleclick(object sender, MouseButtonEventArgs e)
        {
            // Same check for the result field editor.
            if (process is API.Model.Process)
                controller.UIController.OpenCustomTypeEditor(viewModel.Output, "Edit Result Fields");
        }
    }
}
