/*
 * View model for a tree that lists a process's functions and their execution paths. It handles
 * paste and drag-and-drop into that tree. DragOver runs IsValidDragDrop to choose an effect and
 * stores it with the mouse button in fields. It then draws a drag-drop adorner and animates
 * padding or margin to open a gap. Drop reads those stored fields to copy, move or show a
 * right-drag menu. Placeholder adorners mark expanded, empty execution paths and are refreshed
 * recursively, after a short timer when collections change. TreeListView and
 * HorizontalScrollOffsetFunc must be set before a drag reaches this tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Common.UI.Helpers;
using Lanmeno.IxnoTo.API.Analytics;
using Lanmeno.IxnoTo.API.Controls.TreeListView;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Controls.ProcessControl.Helpers;
using Lanmeno.IxnoTo.Process.Helpers;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Plugin.UI.Helpers;
using DragDropWrapper = Lanmeno.IxnoTo.API.DragDrop.DragDropWrapper;

namespace Lanmeno.IxnoTo.Process.Controls.ProcessControl
{
    /// <summary>
    /// Serves as both drag source and drop target; the drag-drop library calls StartDrag on the
    /// source side and DragOver, Drop and the finish callbacks on the target side.
    /// </summary>
    internal class ControlVM : INotifyPropertyChanged, IDragSource, IDropTarget, IDisposable
    {
        /// <summary>
        /// Kind of data recognised by IsValidDragDrop; only Service changes later behaviour, by
        /// making DragOver skip the adorner and auto-scroll.
        /// </summary>
        private enum DraggedItem
        {
            None,
            Function,
            Service,
            Type,
            CustomType,
            Process
        }

        /// <summary>
        /// Milliseconds for a full gap animation, also used as the delay before a placeholder
        /// refresh; a partly run animation is scaled down from this.
        /// </summary>
        private const int timeToAnimate = 50;
        /// <summary>
        /// Height in device-independent units of the gap opened above or below the target row
        /// during a drag.
        /// </summary>
        private const int animationHeight = 20;

        /// <summary>
        /// Distance from the tree's top or bottom edge within which DragOver scrolls by one line.
        /// </summary>
        private const int scrollViewerThreshold = 10;

        private readonly Lanmeno.IxnoTo.API.Model.ProcessBase process;

        /// <summary>
        /// Created by ModifyRxSubscriptions(true) in the constructor; disposed, cleared and set to
        /// null by Dispose.
        /// </summary>
        private List<IDisposable> rxSubscriptions;

        /// <summary>
        /// Extra row shown after the last function so a drop can land after the end of the list;
        /// its ShowsPlaceHolder is set while it is the adorned row.
        /// </summary>
        private readonly DummyItem dummyItem;

        /// <summary>
        /// These three fields carry the DragOver result to Drop; DragOver declares locals of the
        /// same names and writes back through this.
        /// </summary>
        private DragDropEffects rightDragEffects = DragDropEffects.None;
        private DragDropEffects currentEffect = DragDropEffects.None;
        private MouseButton dragButton;

        private readonly MainViewController controller;

        /// <summary>
        /// Lazy so the lookup runs on first auto-scroll, after TreeListView is set and its visual
        /// tree exists; Skip(1) takes the second ScrollViewer under the tree, not the first.
        /// </summary>
        private readonly Lazy<ScrollViewer> treeViewScrollViewer;

        public ControlVM(MainViewController controller, Lanmeno.IxnoTo.API.Model.ProcessBase process)
        {
            this.controller = controller;
            this.process = process;

            dummyItem = new DummyItem(controller.UIController);

            OnPropertyChanged("Header");

            ModifyRxSubscriptions(true);

            // Both handlers only re-raise DebugMode so bindings re-read it from the debug
            // controller.
            controller.DebugController.DebugModeEntered += processToDebug => OnPropertyChanged("DebugMode");
            controller.DebugController.DebugModeFinished += () => OnPropertyChanged("DebugMode");

            // CanPaste and Paste both resolve the target through GetPasteItem, so the enabled
            // state and the action use the same item.
            PasteCommand = new DelegateCommand(Paste, CanPaste);

            // Combines the live Functions collection with a one-item collection holding dummyItem,
            // so the dummy row always follows the last function as functions are added or removed.
            TopItems = new CompositeCollection
            {
                new CollectionContainer { Collection = Functions },
                new CollectionContainer { Collection = new System.Collections.ObjectModel.ObservableCollection<UIItem> { dummyItem } }
            };

            treeViewScrollViewer = new Lazy<ScrollViewer>(() => TreeListView.FindChildren<ScrollViewer>().Skip(1).FirstOrDefault());

        }

        public bool DebugMode
        {
            get { return controller.DebugController.DebugMode; }
        }

        public Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView TreeListView { get; set; }

        public CustomType Input { get { return process.Input; } }
        public CustomType Output { get { return process.Output; } }

        public event PropertyChangedEventHandler PropertyChanged;


        public Func<double> HorizontalScrollOffsetFunc { get; set; }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Header
        {
            get { return process.WebQualifiedPath; }
        }

        public System.Collections.ObjectModel.ObservableCollection<Lanmeno.IxnoTo.API.Model.Function> Functions
        {
            get { return process.Functions; }
        }

        public CompositeCollection TopItems { get; }


        public ICommand PasteCommand { get; }

        private bool CanPaste()
        {
            var pasteItem = GetPasteItem();
            return pasteItem.CanPasteFromClipboard();
        }

        /// <summary>
        /// Exceptions from pasting are shown to the user instead of propagating out of the command.
        /// </summary>
        private void Paste()
        {
            try
            {
                var pasteItem = GetPasteItem();
                pasteItem.PasteFromClipboard();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the selected function or execution path only when it belongs to this process,
        /// searched through AllFunctions and their paths; otherwise the process itself. For
        /// example, a function selected in another process's tree makes the paste go into this
        /// process.
        /// </summary>
        private Lanmeno.IxnoTo.API.Model.UIItem GetPasteItem()
        {
            var currentObject = controller.UIController.CurrentObject;
            if (currentObject is Lanmeno.IxnoTo.API.Model.Function && process.AllFunctions.Contains(currentObject))
            {
                return currentObject;
            }
            if (currentObject is ExecutionPath && process.AllFunctions.SelectMany(func => func.ExecutionPaths).Contains(currentObject))
            {
                return currentObject;
            }
            return process;
        }

        /// <summary>
        /// IsEventEmpty, IsProcessEmpty and FunctionsEmpty look only at top-level Functions; the
        /// second Rx subscription re-raises all three when that collection changes.
        /// </summary>
        public bool IsEventEmpty
        {
            get { return process is Lanmeno.IxnoTo.API.Model.Event && FunctionsEmpty; }
        }

        public bool IsProcessEmpty
        {
            get { return process is Lanmeno.IxnoTo.API.Model.Process && FunctionsEmpty; }
        }

        public bool FunctionsEmpty
        {
            get { return !Functions.Any(); }
        }

        public void Dispose()
        {
            ModifyRxSubscriptions(false);
        }

        /// <summary>
        /// Always allows the drag to start; StartDrag decides whether any data is actually offered.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            UpdateDragDropAdorner(null, null, false, dropInfo.VisualTarget as Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView);
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
            UpdateDragDropAdorner(null, null, false, dragInfo.VisualSource as Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView);
        }

        public void DragCancelled()
        {
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }

        /// <summary>
        /// Data and effects are cleared first, so the early return in debug mode or with no source
        /// item leaves nothing to drag. Only a function not being renamed is dragged. It is
        /// collapsed and deselected, and both Copy and Move are offered for the drop side to
        /// choose.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = null;
            dragInfo.Effects = DragDropEffects.None;

            if (controller.DebugMode || dragInfo.SourceItem == null)
            {
                return;
            }

            var function = dragInfo.SourceItem as Lanmeno.IxnoTo.API.Model.Function;
            if (function != null && !function.IsEditingName)
            {
                function.IsExpanded = false;
                function.IsSelected = false;

                dragInfo.Data = function.GetDragDropWrapper();
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Each pass recomputes the effect, the right-drag options and the item kind. If the check
        /// fails the method returns and the fields keep their previous values. After an exception
        /// the message is shown and whatever the check had already written through its out
        /// parameters is stored.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            var currentEffect = DragDropEffects.None;
            var rightDragEffects = DragDropEffects.None;
            var draggedItem = DraggedItem.None;
            try
            {

                if (!IsValidDragDrop(dropInfo, dropInfo.Data, out currentEffect, out rightDragEffects, out draggedItem))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            dropInfo.Effects = this.currentEffect = currentEffect;
            // Remembered so Drop can tell a right-button drag, which shows a menu, from a
            // left-button one.
            dragButton = DragDropHelpers.GetDragButton(dropInfo);
            this.rightDragEffects = rightDragEffects;

            // Services are created by a command rather than inserted at a position, so no
            // insertion marker or scrolling is needed.
            if (draggedItem == DraggedItem.Service)
            {
                return;
            }

            // Yields the row to adorn, the row whose bounds size the marker, and whether the
            // marker goes above the row.
            var adornerDetails = AdornerDetails.Create(process, dropInfo, dummyItem);
            UpdateDragDropAdorner(adornerDetails.ItemToAdorn, adornerDetails.ItemBoundsToUse, adornerDetails.AdornerAtTop, dropInfo.VisualTarget as Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView);
            UpdateScrollOffset(dropInfo);
        }

        /// <summary>
        /// A right-button drop defers to a menu, and that menu clears the adorners when it closes.
        /// A left-button drop applies the stored effect, with Copy taking precedence when both
        /// flags are set. It then clears the marker and snaps every gap shut.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (dragButton == MouseButton.Right)
            {
                DisplayDragDropPopup(dropInfo);
            }
            else
            {
                if (currentEffect.HasFlag(DragDropEffects.Copy))
                {
                    PerformDragDrop(dropInfo, dropInfo.Data, true);
                }
                else if (currentEffect.HasFlag(DragDropEffects.Move))
                {
                    PerformDragDrop(dropInfo, dropInfo.Data);
                }

                UpdateDragDropAdorner(null, null, false, dropInfo.VisualTarget as Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView);
                ResetAllAnimations(dropInfo);
            }
        }

        /// <summary>
        /// Passing a null animation removes any running padding or margin animation, and the values
        /// are then set to zero, so gaps close instantly instead of easing back.
        /// </summary>
        private void ResetAllAnimations(IDropInfo dropInfo)
        {
            var treeListView = dropInfo.VisualTarget as Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView;
            foreach (var itemContainer in treeListView.GetAllItemContainers(false))
            {
                itemContainer.BeginAnimation(Control.PaddingProperty, null, HandoffBehavior.SnapshotAndReplace);
                itemContainer.BeginAnimation(FrameworkElement.MarginProperty, null, HandoffBehavior.SnapshotAndReplace);
                itemContainer.Padding = itemContainer.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Attached by RefreshPlaceHolderAdorners; expanding or collapsing an item re-runs the
        /// refresh for the scope that item belongs to.
        /// </summary>
        private void TreeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                RefreshPlaceHolderAdorners(TreeListView, sender as UIItem);
            }
        }

        /// <summary>
        /// Refreshes from the process's top-level functions downward.
        /// </summary>
        public void RefreshPlaceHolderAdorners(Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView treeListView, bool makeVisible = true)
        {
            RefreshPlaceHolderAdorners(treeListView, process, process.Functions, makeVisible);
        }

        /// <summary>
        /// Picks the refresh scope: an execution path refreshes its own functions, an item inside a
        /// path re-enters with that path, and anything else, including null, refreshes the whole
        /// process.
        /// </summary>
        public void RefreshPlaceHolderAdorners(Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView treeListView, UIItem item, bool makeVisible = true)
        {
            if (item is ExecutionPath)
            {
                RefreshPlaceHolderAdorners(treeListView, item, (item as ExecutionPath).Functions, makeVisible);
            }
            else if (item?.Parent is ExecutionPath)
            {
                RefreshPlaceHolderAdorners(treeListView, item.Parent, makeVisible);
            }
            else
            {
                RefreshPlaceHolderAdorners(treeListView, makeVisible);
            }
        }

        /// <summary>
        /// Visibility narrows at each level by ANDing with the parent's IsExpanded. Each path's old
        /// placeholder is removed before recursing with visibility that also needs the path and its
        /// function expanded. Handlers are removed before being re-added so repeated refreshes
        /// never attach twice. A collapsed path keeps its own handler while its level is visible,
        /// so expanding it triggers a refresh.
        /// </summary>
        private void RefreshPlaceHolderAdorners(Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView treeListView, UIItem parentItem, IEnumerable<UIItem> functionItems, bool makeVisible = true)
        {
            if (parentItem != null)
            {
                makeVisible &= parentItem.IsExpanded;
            }
            foreach (var item in functionItems)
            {
                var function = item as Lanmeno.IxnoTo.API.Model.Function;
                foreach (var execPath in function.ExecutionPaths)
                {
                    var itemContainer = treeListView.GetItemContainer(execPath);
                    if (itemContainer != null)
                    {
                        RemovePlaceHolderAdorner(itemContainer);
                    }
                    RefreshPlaceHolderAdorners(treeListView, execPath, execPath.Functions, makeVisible && execPath.IsExpanded && function.IsExpanded);

                    execPath.PropertyChanged -= TreeItem_PropertyChanged;
                    if (makeVisible)
                    {
                        execPath.PropertyChanged += TreeItem_PropertyChanged;
                    }
                }
                item.PropertyChanged -= TreeItem_PropertyChanged;
                if (makeVisible)
                {
                    item.PropertyChanged += TreeItem_PropertyChanged;
                }
            }
            // Example: an expanded function whose expanded path has no functions recurses with an
            // empty list and makeVisible true, so that path's row gets the placeholder; if the
            // path were collapsed, makeVisible would be false here.
            if (makeVisible && !functionItems.Any() && parentItem is ExecutionPath)
            {
                var itemContainer = treeListView.GetItemContainer(parentItem);
                if (itemContainer != null)
                {
                    ApplyPlaceHolderAdorner(itemContainer);
                }
            }
        }

        /// <summary>
        /// Undoes ApplyPlaceHolderAdorner. It removes the placeholder-style adorner from the row
        /// element inside the cell's scroll viewer and the BackgroundAdorner from the container.
        /// SingleOrDefault expects at most one of each.
        /// </summary>
        private void RemovePlaceHolderAdorner(TreeListViewItem itemContainer)
        {
            var scrollViewer = GetScrollViewer(itemContainer);
            if (scrollViewer == null)
            {
                return;
            }
            var gridViewRowPresenter = (FrameworkElement)scrollViewer.FindName("Row");
            if (gridViewRowPresenter == null)
            {
                return;
            }
            var gridAdornerLayer = AdornerLayer.GetAdornerLayer(gridViewRowPresenter);
            // GetAdorners returns null when an element has no adorners, hence the empty-array
            // fallback used throughout.
            var existingPlaceHolderAdorner = (gridAdornerLayer.GetAdorners(gridViewRowPresenter) ?? new Adorner[0])
                .OfType<PlaceHolderAdorner>()
                .SingleOrDefault(a => a.DrawStyle == PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle);
            if (existingPlaceHolderAdorner != null)
            {
                gridAdornerLayer.Remove(existingPlaceHolderAdorner);
            }

            var controlAdornerLayer = AdornerLayer.GetAdornerLayer(itemContainer);

            var backgroundAdorner = (controlAdornerLayer.GetAdorners(itemContainer) ?? new Adorner[0])
                .OfType<BackgroundAdorner>()
                .SingleOrDefault();
            if (backgroundAdorner != null)
            {
                controlAdornerLayer.Remove(backgroundAdorner);
            }
        }

        /// <summary>
        /// The placeholder adorner is sized by the row element itself and indented by the
        /// container's tree level. The BackgroundAdorner is added only if the container lacks one,
        /// so repeated refreshes do not stack them.
        /// </summary>
        private void ApplyPlaceHolderAdorner(TreeListViewItem itemContainer)
        {
            var placeHolderAdornerItem = GetPlaceHolderAdornerItem(itemContainer);
            if (placeHolderAdornerItem == null)
            {
                return;
            }
            ApplyAdorner(placeHolderAdornerItem, placeHolderAdornerItem, false, PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle, itemContainer.Level);

            var adornerLayer = AdornerLayer.GetAdornerLayer(itemContainer);
            var backgroundAdorner = (adornerLayer.GetAdorners(itemContainer) ?? new Adorner[0]).OfType<BackgroundAdorner>().SingleOrDefault();
            if (backgroundAdorner == null)
            {
                adornerLayer.Add(new BackgroundAdorner(itemContainer));
            }
        }

        private FrameworkElement GetPlaceHolderAdornerItem(TreeListViewItem itemContainer)
        {
            var scrollViewer = GetScrollViewer(itemContainer);
            if (scrollViewer == null)
            {
                return null;
            }
            return (FrameworkElement)scrollViewer.FindName("Row");
        }

        /// <summary>
        /// Finds the header row presenter in the item's template. UpdateLayout forces its cells to
        /// be generated so visual child 1 exists. That child is used as the root for finding the
        /// named ScrollViewer in the second column's cell template.
        /// </summary>
        private ScrollViewer GetScrollViewer(TreeListViewItem treeViewItem)
        {
            var gridViewRowPresenter = (GridViewRowPresenter)treeViewItem.Template.FindName("PART_Header", treeViewItem);
            if (gridViewRowPresenter == null)
            {
                return null;
            }

            gridViewRowPresenter.UpdateLayout();

            var namedObject = VisualTreeHelper.GetChild(gridViewRowPresenter, 1);
            var scrollViewer = (ScrollViewer)gridViewRowPresenter.Columns[1].CellTemplate.FindName("ScrollViewer", (FrameworkElement)namedObject);
            return scrollViewer;
        }


        /// <summary>
        /// Drag-drop adorners on all rows are collapsed first, except that the target row's current
        /// gap is left open. A marker above the row opens a top-padding gap. A marker below opens a
        /// bottom-margin gap, but only when the row already shows a placeholder. A null itemToAdorn
        /// just clears everything.
        /// </summary>
        private void UpdateDragDropAdorner(UIItem itemToAdorn, UIItem itemBoundsToUse, bool drawAdornerAtTop, Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView treeListView)
        {
            var currentItem = itemToAdorn == null ? null : treeListView.GetItemContainer(itemToAdorn);
            ClearDragDropAdorners(treeListView.GetAllItemContainers(true), drawAdornerAtTop, currentItem);

            if (currentItem != null)
            {
                currentItem.IsSelected = false;
                if (drawAdornerAtTop)
                {
                    var oldAnimation = currentItem.GetAnimationBaseValue(Control.PaddingProperty) as ThicknessAnimation;
                    // An animation already heading to animationHeight is left running. With a
                    // previous value, time scales with the remaining distance: padding top at 15
                    // gives (20 − 15) / 20 = 0.25, so 12.5 ms instead of 50.
                    if (oldAnimation == null || oldAnimation.To.Value.Top != animationHeight)
                    {
                        double animationTimeMultiplier = (oldAnimation == null ? 1 : (animationHeight - currentItem.Padding.Top) / animationHeight);
                        var animation = new ThicknessAnimation(new Thickness(0, animationHeight, 0, 0), TimeSpan.FromMilliseconds(timeToAnimate * animationTimeMultiplier));
                        currentItem.BeginAnimation(Control.PaddingProperty, animation, HandoffBehavior.SnapshotAndReplace);
                    }
                }
                else
                {
                    var placeHolder = GetPlaceHolderAdornerItem(currentItem);
                    if (placeHolder != null)
                    {
                        var adorners = AdornerLayer.GetAdornerLayer(placeHolder).GetAdorners(placeHolder);
                        var existingPlaceHolderAdorners = (adorners ?? new Adorner[0]).OfType<PlaceHolderAdorner>().Where(a => a.DrawStyle == PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle);

                        if (existingPlaceHolderAdorners.Any())
                        {
                            var oldAnimation = currentItem.GetAnimationBaseValue(FrameworkElement.MarginProperty) as ThicknessAnimation;
                            if (null == oldAnimation || oldAnimation.To.Value.Bottom != animationHeight)
                            {
                                double animationTimeMultiplier = (oldAnimation == null ? 1 : (animationHeight - currentItem.Margin.Bottom) / animationHeight);
                                var animation = new ThicknessAnimation(new Thickness(0, 0, 0, animationHeight), TimeSpan.FromMilliseconds(timeToAnimate * animationTimeMultiplier));
                                currentItem.BeginAnimation(FrameworkElement.MarginProperty, animation, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                    }
                }
                // The adorner is shifted left by the horizontal scroll offset so it lines up with
                // scrolled content; rows inside a collapsed execution path get no marker.
                if (AllowDragDropAdorner(currentItem))
                {
                    var itemBoundsToUseContainer = itemBoundsToUse == null ? null : treeListView.GetItemContainer(itemBoundsToUse);
                    ApplyAdorner(currentItem, itemBoundsToUseContainer, drawAdornerAtTop, PlaceHolderAdorner.BoxDrawStyle.DragDropStyle, itemBoundsToUseContainer == null ? 0 : itemBoundsToUseContainer.Level, -HorizontalScrollOffsetFunc());
                }
            }
            dummyItem.ShowsPlaceHolder = itemToAdorn == dummyItem;
        }

        /// <summary>
        /// Reuses an existing adorner of the same style and only updates its bounds, indentation
        /// and offset, so each element carries at most one adorner per style. A background is drawn
        /// only for the placeholder style.
        /// </summary>
        private void ApplyAdorner(FrameworkElement itemToAdorn, FrameworkElement itemBoundsToUse, bool drawAdornerAtTop, PlaceHolderAdorner.BoxDrawStyle adornerStyle, int indentationLevel, double horizontalOffset = 0)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(itemToAdorn);
            var adorners = adornerLayer.GetAdorners(itemToAdorn);
            var existingDragDropAdorner = (adorners ?? new Adorner[0]).OfType<PlaceHolderAdorner>().SingleOrDefault(a => a.DrawStyle == adornerStyle);

            if (existingDragDropAdorner == null)
            {
                existingDragDropAdorner = new PlaceHolderAdorner(itemToAdorn, itemBoundsToUse, drawAdornerAtTop)
                {
                    DrawStyle = adornerStyle,
                    DrawBackground = adornerStyle == PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle,
                    IndentationLevel = indentationLevel,
                    HorizontalOffset = horizontalOffset
                };
                adornerLayer.Add(existingDragDropAdorner);
            }
            else
            {
                existingDragDropAdorner.UpdateAdorner(itemBoundsToUse, drawAdornerAtTop);
                existingDragDropAdorner.IndentationLevel = indentationLevel;
                existingDragDropAdorner.HorizontalOffset = horizontalOffset;
            }

            // Set visible on every call because ClearDragDropAdorners collapses drag-drop adorners
            // rather than removing them.
            existingDragDropAdorner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only rows that carry a drag-drop adorner are touched: the adorner is collapsed and any
        /// open gap eases back to zero. The target row keeps its top gap when the marker is on top
        /// and its bottom gap otherwise. Example: padding top 10 gives 10 / 20 = 0.5, so a 25 ms
        /// close.
        /// </summary>
        public void ClearDragDropAdorners(System.Collections.ObjectModel.Collection<TreeListViewItem> treeListViewItems, bool drawAdornerOnTop = false, TreeListViewItem itemToAdorn = null)
        {
            foreach (var control in treeListViewItems)
            {
                var adorners = AdornerLayer.GetAdornerLayer(control).GetAdorners(control);
                var existingAdorner = (adorners ?? new Adorner[0]).OfType<PlaceHolderAdorner>().FirstOrDefault(a => a.DrawStyle == PlaceHolderAdorner.BoxDrawStyle.DragDropStyle);
                if (existingAdorner != null)
                {
                    existingAdorner.Visibility = Visibility.Collapsed;
                    if (!(control == itemToAdorn && drawAdornerOnTop))
                    {
                        if (control.Padding.Top > 0)
                        {
                            var oldAnimation = control.GetAnimationBaseValue(Control.PaddingProperty) as ThicknessAnimation;
                            if (oldAnimation == null || oldAnimation.To.Value.Top != 0)
                            {
                                double animationTimeMultiplier = (oldAnimation == null ? 1 : control.Padding.Top / animationHeight);
                                var animation = new ThicknessAnimation(new Thickness(0), TimeSpan.FromMilliseconds(timeToAnimate * animationTimeMultiplier));
                                control.BeginAnimation(Control.PaddingProperty, animation, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                    }
                    if (!(control == itemToAdorn && !drawAdornerOnTop))
                    {
                        if (control.Margin.Bottom > 0)
                        {
                            var oldAnimation = control.GetAnimationBaseValue(FrameworkElement.MarginProperty) as ThicknessAnimation;
                            if (oldAnimation == null || oldAnimation.To.Value.Bottom != 0)
                            {
                                double animationTimeMultiplier = (oldAnimation == null ? 1 : control.Margin.Bottom / animationHeight);
                                var animation = new ThicknessAnimation(new Thickness(0), TimeSpan.FromMilliseconds(timeToAnimate * animationTimeMultiplier));
                                control.BeginAnimation(FrameworkElement.MarginProperty, animation, HandoffBehavior.SnapshotAndReplace);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Menu entries follow the right-drag options chosen in DragOver, and each click handler
        /// captures this drop's dropInfo. Cancel is a plain entry with no handler. Closing the menu
        /// by any choice clears the adorners.
        /// </summary>
        private void DisplayDragDropPopup(IDropInfo dropInfo)
        {
            var contextMenu = new ContextMenu();
            if (rightDragEffects.HasFlag(DragDropEffects.Copy))
            {
                var item = new MenuItem();
                item.Header = "Copy";
                item.Icon = new ContentControl { Template = controller.GetImage(AppIcon.Copy) };
                item.Click += (sender, args) => { PerformDragDrop(dropInfo, dropInfo.Data, true); };
                contextMenu.Items.Add(item);
            }
            if (rightDragEffects.HasFlag(DragDropEffects.Move))
            {
                var item = new MenuItem();
                item.Header = "Move";
                item.Icon = new ContentControl { Template = controller.GetImage(AppIcon.Move) };
                item.Click += (sender, args) => { PerformDragDrop(dropInfo, dropInfo.Data, false); };
                contextMenu.Items.Add(item);
            }
            if (contextMenu.Items.Count > 0)
            {
                contextMenu.Items.Add(new Separator());
                contextMenu.Items.Add("Cancel");
                contextMenu.Closed += (sender, args) => UpdateDragDropAdorner(null, null, false, dropInfo.VisualTarget as Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListView);
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// A DataObject from outside is unwrapped and checked again through the same method.
        /// Tool-box functions and types allow Copy with either button. Services allow left-drag
        /// Copy only, when the new-service command can run. Dragged custom types and processes
        /// allow Copy only from this same OS process.
        /// </summary>
        private bool IsValidDragDrop(IDropInfo dropInfo, object data,
            out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects, out DraggedItem draggedItem)
        {
            currentEffect = allowedRightDragEffects = DragDropEffects.None;
            draggedItem = DraggedItem.None;
            if (controller.DebugMode)
            {
                return false;
            }
            var currentLeftEffect = DragDropEffects.None;
            var currentRightEffect = DragDropEffects.None;

            var dragDropData = data as DataObject;
            if (dragDropData != null && DragDropHelpers.GetDragDropData(dragDropData, out DragDropWrapper dataWrapper))
            {
                return IsValidDragDrop(dropInfo, dataWrapper, out currentEffect, out allowedRightDragEffects, out draggedItem);
            }
            else if (data is FunctionItemDescriptor)
            {
                currentLeftEffect = currentRightEffect = allowedRightDragEffects = DragDropEffects.Copy;
                draggedItem = DraggedItem.Function;
            }
            else if (data is ServiceItemDescriptor)
            {
                if (!SolutionCommands.NewService.CanExecute(data, null))
                {
                    return false;
                }
                currentLeftEffect = DragDropEffects.Copy;
                currentRightEffect = allowedRightDragEffects = DragDropEffects.None;
                draggedItem = DraggedItem.Service;
            }
            else if (data is TypeItemDescriptor)
            {
                currentLeftEffect = currentRightEffect = allowedRightDragEffects = DragDropEffects.Copy;
                draggedItem = DraggedItem.Type;
            }
            else if (data is DragDropWrapper)
            {
                var wrapper = data as DragDropWrapper;

                if (wrapper.Item is Lanmeno.Beltaro.Domain.Function)
                {
                    var function = wrapper.Item as Lanmeno.Beltaro.Domain.Function;
                    currentRightEffect = allowedRightDragEffects = DragDropEffects.Copy;
                    draggedItem = DraggedItem.Function;
                    // Moving is allowed only for a function dragged from this same OS process
                    // whose Id already exists in this process, so moves reorder within it; every
                    // other function drag is a copy. Ctrl switches the left-drag effect to Copy
                    // and Shift to Move, when the source offers it.
                    if (wrapper.IsInSameWindowsProcess() && this.process.AllFunctions.Any(x => x.Id == function.Id))
                    {
                        currentLeftEffect = DragDropEffects.Move;
                        allowedRightDragEffects |= DragDropEffects.Move;
                        if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) && dropInfo.DragInfo.Effects.HasFlag(DragDropEffects.Copy))
                        {
                            currentLeftEffect = DragDropEffects.Copy;
                        }
                        else if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.ShiftKey) && dropInfo.DragInfo.Effects.HasFlag(DragDropEffects.Move))
                        {
                            currentLeftEffect = DragDropEffects.Move;
                        }
                    }
                    else
                    {
                        currentLeftEffect = allowedRightDragEffects = DragDropEffects.Copy;
                    }
                }
                else if (IsDraggedCustomType(wrapper) && wrapper.IsInSameWindowsProcess())
                {
                    currentLeftEffect = currentRightEffect = allowedRightDragEffects = DragDropEffects.Copy;
                    draggedItem = DraggedItem.CustomType;
                }
                else if (IsDraggedProcess(wrapper) && wrapper.IsInSameWindowsProcess())
                {
                    currentLeftEffect = currentRightEffect = allowedRightDragEffects = DragDropEffects.Copy;
                    draggedItem = DraggedItem.Process;
                }
            }

            // The held mouse button picks which effect applies; with neither button held the drop
            // is refused.
            if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.LeftMouseButton))
            {
                currentEffect = currentLeftEffect;
                return currentLeftEffect != DragDropEffects.None;
            }
            else if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.RightMouseButton))
            {
                currentEffect = currentRightEffect;
                return currentRightEffect != DragDropEffects.None;
            }

            return false;
        }

        private bool IsDraggedProcess(DragDropWrapper wrapper)
        {
            return wrapper.Item is Lanmeno.Beltaro.Domain.Process;
        }

        private bool IsDraggedCustomType(DragDropWrapper wrapper)
        {
            return wrapper.Item is Lanmeno.Beltaro.Domain.CustomType;
        }

        /// <summary>
        /// Selects the process, then recomputes the drop position. With no row, no bounds row or
        /// the dummy row as bounds, the paste goes into the process itself, which is how a drop
        /// after the last function lands. The marker counts as on top only when the adorned row is
        /// the bounds row.
        /// </summary>
        private void PerformDragDrop(IDropInfo dropInfo, object data, bool copy = false)
        {
            process.IsSelected = true;

            var adornerDetails = AdornerDetails.Create(process, dropInfo, dummyItem);
            var itemToAdorn = adornerDetails.ItemToAdorn;
            var itemBoundsToUse = itemToAdorn == null || adornerDetails.ItemBoundsToUse == null || adornerDetails.ItemBoundsToUse == dummyItem ? process : adornerDetails.ItemBoundsToUse;
            var drawAdornerAtTop = adornerDetails.AdornerAtTop && itemToAdorn == adornerDetails.ItemBoundsToUse;

            var dragDropData = data as DataObject;
            if (dragDropData != null && DragDropHelpers.GetDragDropData(dragDropData, out DragDropWrapper dataWrapper))
            {
                PerformDragDrop(dropInfo, dataWrapper, copy);
            }
            else
            {
                if (data is DragDropWrapper)
                {
                    var wrapper = data as DragDropWrapper;
                    // Paste returns the newly inserted item, which is selected so the user sees
                    // where the drop landed.
                    var pastedFunction = itemBoundsToUse.Paste(wrapper.Item, drawAdornerAtTop, copy);
                    pastedFunction.IsSelected = true;

                    if (IsDraggedCustomType(wrapper))
                    {
                        DesignerAnalyticsSolutions.FunctionCreated(DesignerAnalyticsClient.Log, typeof(Lanmeno.Beltaro.Components.Standard.Types.CustomType).FullName);
                    }
                    else if (IsDraggedProcess(wrapper))
                    {
                        DesignerAnalyticsSolutions.FunctionCreated(DesignerAnalyticsClient.Log, typeof(Lanmeno.Beltaro.Components.Standard.RunProcess).FullName);
                    }
                }
                else if (data is FunctionItemDescriptor)
                {
                    var fid = data as FunctionItemDescriptor;
                    itemBoundsToUse.Paste(fid, drawAdornerAtTop, copy).IsSelected = true;
                    DesignerAnalyticsSolutions.FunctionCreated(DesignerAnalyticsClient.Log, fid.FullTypeName);
                    // Tool-box functions also publish their name on FunctionDroppedObservable
                    // after being pasted and logged.
                    FunctionDroppedObservable.Subject.OnNext(fid.Name);
                }
                else if (data is ServiceItemDescriptor)
                {
                    // Services are created through the solution command, not pasted into the tree.
                    var sid = data as ServiceItemDescriptor;
                    SolutionCommands.NewService.Execute(sid, null);
                }
            }
        }

        /// <summary>
        /// The first subscription re-raises Header on every change. It starts a one-shot timer for
        /// Functions or ExecutionPaths changes, so the placeholder refresh runs after the tree has
        /// had time to create item containers. Each such change starts its own timer. The second
        /// updates the empty flags on process function-list changes. The third resets read mode for
        /// this process on any function-container collection change.
        /// </summary>
        private void ModifyRxSubscriptions(bool add)
        {
            if (add)
            {
                rxSubscriptions = new List<IDisposable>();
                rxSubscriptions.Add(controller.UIController.AllPropertyChanges.Subscribe(args =>
                {
                    OnPropertyChanged("Header");
                    if (args.PropertyName == "Functions" || args.PropertyName == "ExecutionPaths")
                    {
                        var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeToAnimate) };
                        timer.Tick += PlaceholderRefreshTimer_Tick;
                        timer.Start();
                    }
                }));
                rxSubscriptions.Add(controller.UIController.AllPropertyChanges.Where(args => typeof(Lanmeno.Beltaro.Domain.ProcessBase).IsAssignableFrom(args.Owner.GetType()) && args.PropertyName == "Functions" && args.IsCollectionProperty)
                    .Subscribe(args =>
                    {
                        OnPropertyChanged("IsEventEmpty");
                        OnPropertyChanged("IsProcessEmpty");
                        OnPropertyChanged("FunctionsEmpty");
                    }));
                rxSubscriptions.Add(controller.UIController.AllPropertyChanges
                    .Where(args => typeof(Lanmeno.Beltaro.Domain.FunctionContainer).IsAssignableFrom(args.Owner.GetType()) && (args.PropertyName == "Functions" || args.PropertyName == "ExecutionPaths") && args.IsCollectionProperty)
                    .Subscribe(args =>
                    {
                        if (controller.ReadModeProcessId == process.Id)
                        {
                            controller.ResetReadModeProcessId();
                        }
                    }));
            }
            else
            {
                foreach (var item in rxSubscriptions)
                {
                    item.Dispose();
                }
                rxSubscriptions.Clear();
                rxSubscriptions = null;
            }
        }

        /// <summary>
        /// Stopping the timer first makes each timer fire once, so one collection change causes one
        /// refresh.
        /// </summary>
        private void PlaceholderRefreshTimer_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Threading.DispatcherTimer)sender).Stop();
            RefreshPlaceHolderAdorners(TreeListView);
        }

        /// <summary>
        /// Returns false only for a row whose item sits directly in a collapsed execution path;
        /// every other row, including ones without a UIItem context, may show the marker.
        /// </summary>
        private static bool AllowDragDropAdorner(Lanmeno.IxnoTo.API.Controls.TreeListView.TreeListViewItem treeListViewItem)
        {
            var uiItem = treeListViewItem.DataContext as UIItem;
            if (uiItem != null)
            {
                if (uiItem.Parent is Lanmeno.IxnoTo.API.Model.ExecutionPath)
                {
                    var execPath = uiItem.Parent as Lanmeno.IxnoTo.API.Model.ExecutionPath;
                    if (!execPath.IsExpanded)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on each DragOver, so holding the pointer near an edge keeps scrolling as drag
        /// events arrive. Example: with a tree height of 400 and Y at 395, |395 − 400| = 5 &lt; 10,
        /// so it scrolls down one line; Y at 4 scrolls up.
        /// </summary>
        private void UpdateScrollOffset(IDropInfo dropInfo)
        {
            if (Math.Abs(dropInfo.DropPosition.Y - TreeListView.ActualHeight) < scrollViewerThreshold)
            {
                treeViewScrollViewer.Value?.LineDown();
            }
            else if (Math.Abs(dropInfo.DropPosition.Y) < scrollViewerThreshold)
            {
                treeViewScrollViewer.Value?.LineUp();
            }
        }
    }
}
