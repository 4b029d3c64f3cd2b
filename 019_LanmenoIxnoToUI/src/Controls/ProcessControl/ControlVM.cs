/*
 * Backs one process's tree view: it exposes the process's functions plus a trailing dummy row as
 * TopItems, pastes clipboard content into the selected function, execution path or process, and
 * acts as both drag source and drop target for functions, toolbox descriptors and referenced
 * domain items. While a drag is over the tree, DragOver works out the effect and stores it, then
 * draws guide lines, a drop box and a gap opened by padding or margin animations; Drop or the
 * right-button popup then calls PerformDragDrop and clears those visuals. Separately, placeholder
 * boxes are kept on empty, expanded execution paths and redrawn after collection changes or
 * expand/collapse. Rx subscriptions on the controller's AllPropertyChanges drive header, emptiness
 * and read-mode updates. TreeListView and HorizontalScrollOffsetFunc must be set by the view
 * before drags, placeholder refreshes or auto-scroll run, and Dispose releases the subscriptions.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.ObjectModel;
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
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Controls.TreeListView;
using Lanmeno.IxnoTo.Api.DragDrop;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.UI.Commands;
using Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using System.Windows.Threading;
using DomainFunction = Lanmeno.Beltaro.Domain.Function;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl;

internal class ControlVM : INotifyPropertyChanged, IDragSource, IDropTarget, IDisposable
{
    /// <summary>
    /// Full duration in milliseconds of a gap opening or closing animation, and also the delay
    /// before placeholders are redrawn after a collection change.
    /// </summary>
    private const int TimeToAnimate = 50;
    /// <summary>
    /// Height in device-independent units of the gap opened above a row (padding top) or below it
    /// (margin bottom) while dragging.
    /// </summary>
    private const int AnimationHeight = 20;
    /// <summary>
    /// Distance from the top or bottom edge of the tree within which a drag scrolls by one line.
    /// </summary>
    private const int ScrollViewerThreshold = 10;

    private readonly ProcessBase process;
    /// <summary>
    /// Created by ModifyRxSubscriptions(true) in the constructor, and disposed and set to null by
    /// Dispose.
    /// </summary>
    private List<IDisposable> rxSubscriptions;

    /// <summary>
    /// Sentinel row shown after the functions, so there is a drop target past the last function;
    /// its ShowsPlaceHolder is set only while it is the adorned item.
    /// </summary>
    private readonly DummyItem dummyItem;
    /// <summary>
    /// The Copy and Move flags recorded in DragOver; they decide which entries the right-button
    /// popup offers.
    /// </summary>
    private DragDropEffects rightDragEffects;
    /// <summary>
    /// Effect stored by DragOver and read by Drop, which does not recompute it.
    /// </summary>
    private DragDropEffects currentEffect;
    /// <summary>
    /// Button recorded during DragOver; Drop shows the Copy/Move popup when it is the right button.
    /// </summary>
    private MouseButton dragButton;
    private readonly MainViewController controller;

    /// <summary>
    /// Resolved once, on the first auto-scroll, so the tree's template is already applied; Skip(1)
    /// passes over the first ScrollViewer found and takes the second.
    /// </summary>
    private readonly Lazy<ScrollViewer> treeViewScrollViewer;

    public ControlVM(MainViewController controller, ProcessBase process)
    {
        this.controller = controller;
        this.process = process;
            
        // The dummy item must exist before TopItems is built below.
        dummyItem = new DummyItem(controller.UIController);
        OnPropertyChanged(nameof(Header));
        // Starts listening to model changes; Dispose undoes this.
        ModifyRxSubscriptions(true);

        // The view re-reads IsDebugging whenever debug mode starts or ends.
        controller.DebugModeEntered += (_, _) => OnPropertyChanged(nameof(IsDebugging));
        controller.DebugModeExited += (_, _) => OnPropertyChanged(nameof(IsDebugging));

        // CanPaste and Paste both go through GetPasteItem, so the enabled state and the actual
        // target always agree.
        PasteCommand = new DelegateCommand(Paste, CanPaste);

        // The first container wraps the process's own observable Functions, so additions and
        // removals show up without rebuilding; the dummy item always stays last.
        TopItems = new CompositeCollection
        {
            new CollectionContainer { Collection = Functions },
            new CollectionContainer { Collection = new ObservableCollection<UIItem> { dummyItem } }
        };

        treeViewScrollViewer = new Lazy<ScrollViewer>(() => TreeListView.FindChildren<ScrollViewer>().Skip(1).FirstOrDefault());
    }

    public bool IsDebugging => controller.IsDebugging;

    public TreeListView TreeListView { get; set; }
    public ProcessBaseParameter Parameters => process.Parameters;
    public ProcessBaseParameter Result => process.Result;

    public Func<double> HorizontalScrollOffsetFunc { get; set; }

    /// <summary>
    /// Raised after every model change by the first Rx subscription, so renames show in the tab
    /// header.
    /// </summary>
    public string Header => process.WebQualifiedPath;

    public ObservableCollection<Function> Functions => process.Functions;

    public CompositeCollection TopItems { get; }

    public ICommand PasteCommand { get; }

    private bool CanPaste() => GetPasteItem().CanPasteFromClipboard();

    private void Paste()
    {
        // Any paste failure is shown in an error box instead of propagating out of the command.
        try
        {
            GetPasteItem().PasteFromClipboard();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Chooses the paste target from the current selection. A selected function counts only if it
    /// belongs anywhere in this process, and a selected execution path only if it belongs to one of
    /// those functions; anything else, including a selection in another process, falls back to the
    /// process itself.
    /// </summary>
    private UIItem GetPasteItem()
    {
        UIItem currentItem = controller.UIController.CurrentObject;

        // Pasting a function into a function inside this process?
        if (currentItem is Function function && process.AllFunctions.Contains(function))
        {
            return function;
        }

        // Pasting a function into an execution path inside this process?
        if (currentItem is ExecutionPath executionPath &&
            process.AllFunctions
                .SelectMany(func => func.ExecutionPaths)
                .Contains(executionPath))
        {
            return executionPath;
        }

        // Otherwise, paste into the process
        return process;
    }

    /// <summary>
    /// These are computed on each read; the second Rx subscription raises their change
    /// notifications when a process's top-level functions change.
    /// </summary>
    public bool IsEventEmpty => process is Event && FunctionsEmpty;
    public bool IsProcessEmpty => process is Api.Model.Process && FunctionsEmpty;
    public bool FunctionsEmpty => !Functions.Any();

    public void Dispose()
    {
        // Disposes every Rx subscription and drops the list.
        ModifyRxSubscriptions(false);
    }

    public bool CanStartDrag(IDragInfo dragInfo)
    {
        // Every drag is allowed to start; StartDrag does the filtering by leaving Data null and
        // Effects None.
        return true;
    }

    public void Dropped(IDropInfo dropInfo)
    {
        // Passing a null item makes UpdateDragDropAdorner only clear adorners and gaps.
        UpdateDragDropAdorner(null, null, false, dropInfo.VisualTarget as TreeListView);
    }

    public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
    {
        // Clears drag visuals on the source tree once the drag ends, whatever its result.
        UpdateDragDropAdorner(null, null, false, dragInfo.VisualSource as TreeListView);
    }

    public void DragCancelled()
    {
    }

    public bool TryCatchOccurredException(Exception exception)
    {
        // Returns true for every exception, which the drag-drop library takes as handled.
        return true;
    }

    public void StartDrag(IDragInfo dragInfo)
    {
        // Cleared first so every early return below leaves nothing to drag.
        dragInfo.Data = null;
        dragInfo.Effects = DragDropEffects.None;

        if (IsDebugging || dragInfo.SourceItem == null)
        {
            // Nothing to drag
            return;
        }

        // Only drag a function that isn't being renamed
        if (dragInfo.SourceItem is not Function { IsEditingName: false } draggedFunction)
        {
            return;
        }

        // Collapsed and deselected before packaging so the tree does not keep the dragged subtree
        // open or selected.
        draggedFunction.IsExpanded = false;
        draggedFunction.IsSelected = false;
        dragInfo.Data = draggedFunction.GetDragDropWrapper();
        // Both effects are offered; IsValidDragDrop on the target side decides which one applies.
        dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
    }

    public void DragOver(IDropInfo dropInfo)
    {
        // Locals shadow the fields and are copied into them only after validation, so an invalid
        // drag returns before the stored state changes.
        DragDropEffects currentEffect = DragDropEffects.None;
        DragDropEffects rightDragEffects = DragDropEffects.None;

        try
        {
            if (!IsValidDragDrop(dropInfo, dropInfo.Data, out currentEffect, out rightDragEffects))
            {
                return;
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Stored for Drop and DisplayDragDropPopup, which use these values instead of
        // re-evaluating the drag.
        dropInfo.Effects = this.currentEffect = currentEffect;
        dragButton = DragDropHelpers.GetDragButton(dropInfo);
        this.rightDragEffects = rightDragEffects;

        // When dragging a service from the toolbox directly onto the tree, do not show any drag/drop adorners
        if (!(dropInfo.Data is ServiceItemDescriptor))
        {
            // AdornerDetails is computed from the process, the drop position and the dummy item;
            // its three results feed UpdateDragDropAdorner directly.
            AdornerDetails adornerDetails = AdornerDetails.Create(process, dropInfo, dummyItem);
            UpdateDragDropAdorner(adornerDetails.ItemToAdorn, adornerDetails.ItemBoundsToUse, adornerDetails.AdornerAtTop, dropInfo.VisualTarget as TreeListView);
            // Scrolls the tree when the cursor is near its top or bottom edge.
            UpdateScrollOffset(dropInfo);
        }
    }

    public void Drop(IDropInfo dropInfo)
    {
        // If dropping using the right mouse button, display the drag/drop popup
        if (dragButton == MouseButton.Right)
        {
            // The popup performs the drop later through its menu items, so adorners stay until the
            // menu closes.
            DisplayDragDropPopup(dropInfo);
            return;
        }

        // Copy is tested first, so an effect carrying both flags copies.
        if (currentEffect.HasFlag(DragDropEffects.Copy))
        {
            // If copying, just paste
            PerformDragDrop(dropInfo, dropInfo.Data, true);
        }
        else if (currentEffect.HasFlag(DragDropEffects.Move))
        {
            // If moving, cut and paste
            PerformDragDrop(dropInfo, dropInfo.Data, false);
        }

        // Clears the adorners first; ResetAllAnimations then removes any gap left on any row.
        UpdateDragDropAdorner(null, null, false, dropInfo.VisualTarget as TreeListView);

        ResetAllAnimations(dropInfo);
    }

    /// <summary>
    /// Stops padding and margin animations on each item container of the target tree and resets
    /// both to zero.
    /// </summary>
    private void ResetAllAnimations(IDropInfo dropInfo)
    {
        foreach (var child in (dropInfo.VisualTarget as TreeListView).GetAllItemContainers(false))
        {
            // Passing null removes the animation so the zero Thickness set below takes effect
            // instead of the animated value.
            child.BeginAnimation(Control.PaddingProperty, null);
            child.BeginAnimation(FrameworkElement.MarginProperty, null);
            child.Padding = child.Margin = new Thickness();
        }
    }

    /// <summary>
    /// Hooked by RefreshPlaceHolderAdorners on visible functions and paths; expanding or collapsing
    /// one redraws placeholders for its scope.
    /// </summary>
    private void TreeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UIItem.IsExpanded))
        {
            RefreshPlaceHolderAdorners(TreeListView, sender as UIItem);
        }
    }

    /// <summary>
    /// Refreshes placeholders across the whole process, starting at its top-level functions.
    /// </summary>
    public void RefreshPlaceHolderAdorners(TreeListView treeListView, bool makeVisible = true)
    {
        RefreshPlaceHolderAdorners(treeListView, process, process.Functions, makeVisible);
    }

    /// <summary>
    /// Narrows the refresh: an execution path refreshes its own functions; an item whose parent is
    /// a path refreshes that parent path; anything else, including null, refreshes the whole
    /// process. For example, collapsing a function inside path P refreshes P's subtree.
    /// </summary>
    public void RefreshPlaceHolderAdorners(TreeListView treeListView, UIItem item, bool makeVisible = true)
    {
        if (item is ExecutionPath path)
        {
            RefreshPlaceHolderAdorners(treeListView, item, path.Functions, makeVisible);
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
    /// Walks functions and their execution paths recursively: removes old placeholders, recurses
    /// with visibility requiring every ancestor to be expanded, re-hooks expand handlers only on
    /// visible items, and finally adds a placeholder if the parent is an expanded, empty execution
    /// path.
    /// </summary>
    private void RefreshPlaceHolderAdorners(TreeListView treeListView, UIItem parentItem, IEnumerable<UIItem> functionItems, bool makeVisible = true)
    {
        if (parentItem != null)
        {
            // Visibility is inherited: once an ancestor is collapsed, nothing below it gets a
            // placeholder or a handler.
            makeVisible &= parentItem.IsExpanded;
        }

        foreach (var functionItem in functionItems)
        {
            var functionItemParent = functionItem as Function;

            foreach (var path in functionItemParent.ExecutionPaths)
            {
                // Remove
                var itemContainer = treeListView.GetItemContainer(path);
                // Containers exist only for realized rows, so unrealized paths are skipped but
                // still recursed into.
                if (itemContainer != null)
                {
                    RemovePlaceHolderAdorner(itemContainer);
                }

                // A nested path is visible only if this level is, the path is expanded and its
                // owning function is expanded.
                RefreshPlaceHolderAdorners(treeListView, path, path.Functions, makeVisible && path.IsExpanded && functionItemParent.IsExpanded);

                // Unhooking before hooking keeps at most one handler per path however often this
                // runs; hidden paths stay unhooked.
                path.PropertyChanged -= TreeItem_PropertyChanged;
                if (makeVisible)
                {
                    path.PropertyChanged += TreeItem_PropertyChanged;
                }
            }

            // Same single-subscription rule as for paths above.
            functionItem.PropertyChanged -= TreeItem_PropertyChanged;

            if (makeVisible)
            {
                functionItem.PropertyChanged += TreeItem_PropertyChanged;
            }
        }

        // Add visuals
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
    /// Removes the two placeholder visuals: the PlaceHolderStyle box on the row element named
    /// "Row", and the BackgroundAdorner on the item container.
    /// </summary>
    private void RemovePlaceHolderAdorner(TreeListViewItem itemContainer)
    {
        // Are there any adorners to be removed?
        var scrollViewer = GetScrollViewer(itemContainer);
        if (scrollViewer == null)
        {
            return;
        }

        // Remove the adorner from the scroll viewer
        var itemToAdorn = (FrameworkElement)scrollViewer.FindName("Row");
        if (itemToAdorn == null)
        {
            return;
        }

        var adornerLayer = AdornerLayer.GetAdornerLayer(itemToAdorn);
        // GetAdorners returns null when the element has none, hence the empty fallback;
        // SingleOrDefault relies on ApplyAdorner keeping at most one adorner per style.
        var adorner = (adornerLayer.GetAdorners(itemToAdorn) ?? Array.Empty<Adorner>())
            .OfType<PlaceHolderAdorner>()
            .SingleOrDefault(a => a.DrawStyle == PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle);
        if (adorner != null)
        {
            adornerLayer.Remove(adorner);
        }

        // Remove the adorner from the item container
        adornerLayer = AdornerLayer.GetAdornerLayer(itemContainer);
        var backgroundAdorner = (adornerLayer.GetAdorners(itemContainer) ?? Array.Empty<Adorner>())
            .OfType<BackgroundAdorner>()
            .SingleOrDefault();
        if (backgroundAdorner != null)
        {
            adornerLayer.Remove(backgroundAdorner);
        }
    }

    /// <summary>
    /// Draws a placeholder box on the row, using the row itself for bounds and the container's tree
    /// level for indentation, then adds a background adorner to the container unless it already has
    /// one.
    /// </summary>
    private void ApplyPlaceHolderAdorner(TreeListViewItem itemContainer)
    {
        var itemToAdorn = GetPlaceHolderAdornerItem(itemContainer);
        if (itemToAdorn == null)
        {
            return;
        }

        ApplyAdorner(
            itemToAdorn,
            itemToAdorn,
            drawAdornerAtTop: false,
            PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle,
            itemContainer.Level);

        var adornerLayer = AdornerLayer.GetAdornerLayer(itemContainer);
        var backgroundAdorner = (adornerLayer.GetAdorners(itemContainer) ?? Array.Empty<Adorner>())
            .OfType<BackgroundAdorner>()
            .SingleOrDefault();
        if (backgroundAdorner == null)
        {
            adornerLayer.Add(new BackgroundAdorner(itemContainer));
        }
    }

    /// <summary>
    /// Returns the element named "Row" inside the container's cell template, or null when the
    /// template parts are not found.
    /// </summary>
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
    /// Finds the ScrollViewer in the second column's cell template. Returns null if the container
    /// template has no PART_Header presenter.
    /// </summary>
    private ScrollViewer GetScrollViewer(TreeListViewItem treeViewItem)
    {
        var headerPresenter = (GridViewRowPresenter)treeViewItem.Template.FindName("PART_Header", treeViewItem);
        if (headerPresenter == null)
        {
            return null;
        }
        // Forces layout so the presenter's cells exist before its visual children are read.
        headerPresenter.UpdateLayout();

        var gridViewRowPresenter = VisualTreeHelper.GetChild(headerPresenter, 1);
        return (ScrollViewer)headerPresenter.Columns[1].CellTemplate.FindName("ScrollViewer", (FrameworkElement)gridViewRowPresenter);
    }

    /// <summary>
    /// Clears drag visuals on all rows, then, when itemToAdorn is given and realized, opens a gap
    /// above or below it and draws guide lines and a drop box. A null itemToAdorn only clears.
    /// </summary>
    private void UpdateDragDropAdorner(UIItem itemToAdorn, UIItem itemBoundsToUse, bool drawAdornerAtTop, TreeListView treeListView)
    {
        var itemContainer = itemToAdorn == null ? null : treeListView.GetItemContainer(itemToAdorn);
        // The target container is passed so its current gap is not closed and reopened on each
        // DragOver.
        ClearDragDropAdorners(treeListView.GetAllItemContainers(true), drawAdornerAtTop, itemContainer);

        if (itemContainer != null)
        {
            // Prevent any selection from occuring during drag/drop operations when end users mouse over items
            itemContainer.IsSelected = false;

            // The gap above uses padding; the gap below uses margin, so both can be animated
            // separately.
            if (drawAdornerAtTop)
            {
                // Bump the padding for the dragged over item down to make space for the dragged item
                var currentAnimation = itemContainer.GetAnimationBaseValue(Control.PaddingProperty) as ThicknessAnimation;
                // Skips restarting when an animation already targets the full height.
                if (currentAnimation == null || currentAnimation.To.Value.Top != AnimationHeight)
                {
                    // Find the duration of the animation - this will be determined by how far the animation has progess from the previous at the time of invocation
                    double ratioOfAnimationRequired = currentAnimation == null
                        ? 1
                        : (AnimationHeight - itemContainer.Padding.Top) / AnimationHeight;

                    var animation = new ThicknessAnimation(
                        new Thickness(0, AnimationHeight, 0, 0),
                        TimeSpan.FromMilliseconds(TimeToAnimate * ratioOfAnimationRequired));
                    itemContainer.BeginAnimation(Control.PaddingProperty, animation);
                }
            }
            else
            {
                // Only animate if there aren't any place holder adorners
                var row = GetPlaceHolderAdornerItem(itemContainer);
                // Rows with a placeholder box already show where the item will go, so no gap below
                // is opened for them.
                if (row != null)
                {
                    bool hasPlaceHolderAdorner = (AdornerLayer.GetAdornerLayer(row)
                        .GetAdorners(row) ?? Array.Empty<Adorner>())
                        .OfType<PlaceHolderAdorner>()
                        .Where(a => a.DrawStyle == PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle)
                        .Any();

                    if (!hasPlaceHolderAdorner)
                    {
                        // Bump the margin for the dragged over item down to make space for the dragged item
                        var currentAnimation = itemContainer.GetAnimationBaseValue(FrameworkElement.MarginProperty) as ThicknessAnimation;
                        if (currentAnimation == null || currentAnimation.To.Value.Bottom != AnimationHeight)
                        {
                            // Find the duration of the animation - this will be determined by how far the animation has progess from the previous at the time of invocation
                            double ratioOfAnimationRequired = currentAnimation == null
                                ? 1
                                : (AnimationHeight - itemContainer.Margin.Bottom) / AnimationHeight;

                            var animation = new ThicknessAnimation(
                                new Thickness(0, 0, 0, AnimationHeight),
                                TimeSpan.FromMilliseconds(TimeToAnimate * ratioOfAnimationRequired));
                            itemContainer.BeginAnimation(FrameworkElement.MarginProperty, animation);
                        }
                    }
                }
            }

            // Rows inside a collapsed execution path get no guide lines or drop box.
            if (AllowDragDropAdorner(itemContainer))
            {
                // Show the guidelines for the tree item so that the end user can easily identify where they're dropping the item
                ShowDragDropGuideLines(treeListView.GetAllItemContainers(true).Where(x => x.DataContext is ExecutionPath || x.Level == 0));

                var itemToAdornBounds = itemBoundsToUse == null ? null : treeListView.GetItemContainer(itemBoundsToUse);

                ApplyAdorner(
                    itemContainer,
                    itemToAdornBounds,
                    drawAdornerAtTop,
                    PlaceHolderAdorner.BoxDrawStyle.DragDropStyle,
                    itemToAdornBounds == null ? 0 : itemToAdornBounds.Level,
                    -HorizontalScrollOffsetFunc());
            }
        }

        // The dummy row draws its own placeholder only while it is the drop target.
        dummyItem.ShowsPlaceHolder = itemToAdorn == dummyItem;
    }

    /// <summary>
    /// Adds a fresh guide-line adorner to each row given; ClearDragDropAdorners removes them on the
    /// next update. The dummy row is flagged so it can draw differently.
    /// </summary>
    private void ShowDragDropGuideLines(IEnumerable<TreeListViewItem> functionItems)
    {
        var firstItem = functionItems.First(x => x.DataContext is DummyItem);

        foreach (var item in functionItems)
        {
            // Apply a horizontal line at the top and vertical lines
            AdornerLayer.GetAdornerLayer(item)
                .Add(new DragDropGuideLineAdorner(item)
                {
                    IndentationLevel = item.Level,
                    HorizontalOffset = -HorizontalScrollOffsetFunc(),
                    IsDummyItem = item == firstItem
                });
        }
    }

    /// <summary>
    /// Keeps at most one PlaceHolderAdorner per style on an element: an existing one is updated in
    /// place, otherwise a new one is created. Only the placeholder style draws a background.
    /// </summary>
    private void ApplyAdorner(FrameworkElement itemToAdorn, FrameworkElement itemBoundsToUse, bool drawAdornerAtTop,
        PlaceHolderAdorner.BoxDrawStyle adornerStyle, int indentationLevel, double horizontalOffset = 0)
    {
        // Only show/apply the adornwer to the visual tree item's row
        var adornerLayer = AdornerLayer.GetAdornerLayer(itemToAdorn);
        var adorner = (adornerLayer.GetAdorners(itemToAdorn) ?? Array.Empty<Adorner>())
            .OfType<PlaceHolderAdorner>()
            .SingleOrDefault(a => a.DrawStyle == adornerStyle);

        if (adorner == null)
        {
            adorner = new PlaceHolderAdorner(itemToAdorn, itemBoundsToUse, drawAdornerAtTop)
            {
                DrawStyle = adornerStyle,
                DrawBackground = adornerStyle == PlaceHolderAdorner.BoxDrawStyle.PlaceHolderStyle,
                IndentationLevel = indentationLevel,
                HorizontalOffset = horizontalOffset
            };
            adornerLayer.Add(adorner);
        }
        else
        {
            adorner.UpdateAdorner(itemBoundsToUse, drawAdornerAtTop);
            adorner.IndentationLevel = indentationLevel;
            adorner.HorizontalOffset = horizontalOffset;
        }

        // Made visible again because ClearDragDropAdorners collapses drag-drop boxes instead of
        // removing them.
        adorner.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// For each container: removes the guide line, hides the drag-drop box, and animates away any
    /// gap, except the gap that belongs to itemToAdorn in the current direction.
    /// </summary>
    public void ClearDragDropAdorners(Collection<TreeListViewItem> treeListViewItems, bool drawAdornerOnTop = false, TreeListViewItem itemToAdorn = null)
    {
        foreach (var item in treeListViewItems)
        {
            // First remove the drag/drop visuals
            var adornerLayer = AdornerLayer.GetAdornerLayer(item);
            // Null-conditional because a container not yet in a visual tree has no adorner layer.
            var dragDropAdorner = adornerLayer?.GetAdorners(item)?.OfType<DragDropGuideLineAdorner>().FirstOrDefault();
            if (dragDropAdorner != null)
            {
                adornerLayer.Remove(dragDropAdorner);
            }

            var placeHolderAdorner = (adornerLayer.GetAdorners(item) ?? Array.Empty<Adorner>())
                .OfType<PlaceHolderAdorner>()
                .FirstOrDefault(a => a.DrawStyle == PlaceHolderAdorner.BoxDrawStyle.DragDropStyle);
            if (placeHolderAdorner != null)
            {
                placeHolderAdorner.Visibility = Visibility.Collapsed;

                // The current item container should always be adorned
                if (item != itemToAdorn || !drawAdornerOnTop)
                {
                    // Remove space if needed
                    bool hasPadding = item.Padding.Top > 0;
                    if (hasPadding)
                    {
                        var currentAnimation = item.GetAnimationBaseValue(Control.PaddingProperty) as ThicknessAnimation;
                        // Skipped when an animation already runs toward zero. Example: padding at
                        // 10 gives 10 / 20 = 0.5, a 25 ms close.
                        if (currentAnimation == null || currentAnimation.To.Value.Top != 0)
                        {
                            double ratioOfAnimationRequired = currentAnimation == null
                                ? 1
                                : item.Padding.Top / AnimationHeight;

                            var animation = new ThicknessAnimation(
                                new Thickness(0),
                                TimeSpan.FromMilliseconds(TimeToAnimate * ratioOfAnimationRequired));
                            item.BeginAnimation(Control.PaddingProperty, animation);
                        }
                    }
                }

                // The target keeps its bottom margin while adorned below; otherwise the margin gap
                // closes.
                if (item != itemToAdorn || drawAdornerOnTop)
                {
                    // Remove space if needed
                    bool hasMargins = item.Margin.Bottom > 0;
                    if (hasMargins)
                    {
                        var currentAnimation = item.GetAnimationBaseValue(FrameworkElement.MarginProperty) as ThicknessAnimation;
                        if (currentAnimation != null && currentAnimation.To.Value.Bottom == 0)
                        {
                            continue;
                        }

                        double ratioOfAnimationRequired = currentAnimation == null
                            ? 1
                            : item.Padding.Top / AnimationHeight;

                        var animation = new ThicknessAnimation(
                            new Thickness(0),
                            TimeSpan.FromMilliseconds(TimeToAnimate * ratioOfAnimationRequired));
                        item.BeginAnimation(FrameworkElement.MarginProperty, animation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Displays a context menu to determine whether the dragged item should be copied or moved
    /// </summary>
    private void DisplayDragDropPopup(IDropInfo dropInfo)
    {
        // Each entry captures dropInfo and calls PerformDragDrop when clicked; Cancel is a plain
        // string item with no action.
        var contextMenu = new ContextMenu();

        if (rightDragEffects.HasFlag(DragDropEffects.Copy))
        {
            var copyItem = new MenuItem { Header = "Copy" };
            copyItem.Icon = new ContentControl { Template = controller.GetImage(AppIcon.Copy) };
            copyItem.Click += (sender, args) => PerformDragDrop(dropInfo, dropInfo.Data, true);
            contextMenu.Items.Add(copyItem);
        }

        if (rightDragEffects.HasFlag(DragDropEffects.Move))
        {
            var moveItem = new MenuItem { Header = "Move" };
            moveItem.Icon = new ContentControl { Template = controller.GetImage(AppIcon.Cut) };
            moveItem.Click += (sender, args) => PerformDragDrop(dropInfo, dropInfo.Data, false);
            contextMenu.Items.Add(moveItem);
        }

        // The menu opens only if at least one effect is allowed; closing it clears adorners
        // whichever entry was chosen.
        if (contextMenu.Items.Count > 0)
        {
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add("Cancel");
            contextMenu.Closed += (sender, args) => UpdateDragDropAdorner(null, null, false, dropInfo.VisualTarget as TreeListView);
            contextMenu.IsOpen = true;
        }
    }

    /// <summary>
    /// Classifies the dragged data into effects for each mouse button; currentEffect is the one for
    /// the button in use, and the return value says whether the drop is accepted.
    /// </summary>
    private bool IsValidDragDrop(IDropInfo dropInfo, object data, out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects)
    {
        // Both outputs start as None so every early return reports no effect.
        allowedRightDragEffects = currentEffect = DragDropEffects.None;

        // Cannot drop items if the process is open in debug mode
        if (IsDebugging || dropInfo.DragInfo == null)
        {
            return false;
        }

        DragDropEffects leftEffect = DragDropEffects.None;
        DragDropEffects rightEffect = DragDropEffects.None;

        // Override the dropped item with the data wrapper
        if (data is DataObject dataObj && DragDropHelpers.GetDragDropData(dataObj, out DragDropWrapper dataWrapper))
        {
            // A DataObject carrying a wrapper is unwrapped and evaluated once more as the wrapper.
            return IsValidDragDrop(dropInfo, dataWrapper, out currentEffect, out allowedRightDragEffects);
        }

        if (data is FunctionItemDescriptor)
        {
            // Always copy functions from the toolbox onto the process
            allowedRightDragEffects = currentEffect = rightEffect = leftEffect = DragDropEffects.Copy;
        }
        else if (data is ServiceItemDescriptor)
        {
            // Only accept a service if a new service can be created
            if (!SolutionCommands.NewService.CanExecute(data, null))
            {
                return false;
            }

            rightEffect = DragDropEffects.Copy;
        }
        else if (data is TypeItemDescriptor)
        {
            // Always copy custom types from the toolbox onto the process
            allowedRightDragEffects = currentEffect = rightEffect = leftEffect = DragDropEffects.Copy;
        }
        else if (data is DragDropWrapper dragDropWrapper)
        {
            Lanmeno.Beltaro.Domain.DomainItem dropItem = dragDropWrapper.Item;
            // A domain function is copied by default; it can be moved only if it comes from the
            // same Windows process and its Id matches a function anywhere in this process.
            // Example: dragging one of this process's functions with no modifier key gives Move
            // for one button and offers both Copy and Move in the popup.
            if (dropItem is DomainFunction dragDropFunction)
            {
                allowedRightDragEffects = currentEffect = leftEffect = DragDropEffects.Copy;

                // Allow item to be moved if it's part of the process. The user will be prompted
                // with Copy/Move when dragging with the right mouse button (the items will be moved when dragging with
                // the left mouse button).
                if (dragDropWrapper.IsInSameWindowsProcess() && process.AllFunctions.Any(x => x.Id == dragDropFunction.Id))
                {
                    rightEffect = DragDropEffects.Move;
                    allowedRightDragEffects |= DragDropEffects.Move;

                    // Ctrl forces Copy and Shift forces Move, each only when the drag source
                    // offered that effect.
                    if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) && dropInfo.DragInfo.Effects.HasFlag(DragDropEffects.Copy))
                    {
                        rightEffect = DragDropEffects.Copy;
                    }
                    else if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.ShiftKey) && dropInfo.DragInfo.Effects.HasFlag(DragDropEffects.Move))
                    {
                        rightEffect = DragDropEffects.Move;
                    }
                }
                else
                {
                    // Otherwise the function can only be copied
                    allowedRightDragEffects = currentEffect = rightEffect = DragDropEffects.Copy;
                }
            }
            else if (IsReferencedDragItem(dragDropWrapper.Item) && dragDropWrapper.IsInSameWindowsProcess())
            {
                // Custom types, processes and service functions can only be copied onto the process
                allowedRightDragEffects = currentEffect = rightEffect = leftEffect = DragDropEffects.Copy;
            }
        }

        if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.LeftMouseButton))
        {
            // Perform a copy or move action based on what the left drag effect is set to.
            currentEffect = rightEffect;
            return rightEffect != DragDropEffects.None;
        }
        else if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.RightMouseButton))
        {
            // Perform a copy or move action based on what the right drag effect is set to.
            currentEffect = leftEffect;
            return leftEffect != DragDropEffects.None;
        }

        // Neither mouse button reported, so the drop is refused.
        return false;
    }

    /// <summary>
    /// True for the domain item kinds that are dropped as references: custom types, processes and
    /// service functions.
    /// </summary>
    private bool IsReferencedDragItem(Lanmeno.Beltaro.Domain.DomainItem item)
    {
        return item is Lanmeno.Beltaro.Domain.CustomType or Lanmeno.Beltaro.Domain.Process or Lanmeno.Beltaro.Domain.ServiceFunction;
    }

    /// <summary>
    /// Picks where to paste: the process itself when there is no target row, no bounds row, or the
    /// bounds row is the dummy item; otherwise the bounds row. The item goes above only when the
    /// adorned row and the bounds row are the same.
    /// </summary>
    private void PerformDragDrop(IDropInfo dropInfo, object data, bool copy = false)
    {
        // Select the entire process, even if the end user has dragged the item onto part of the tree that isn't selectable
        process.IsSelected = true;
        AdornerDetails adornerDetails = AdornerDetails.Create(process, dropInfo, dummyItem);
        UIItem itemToAdorn = adornerDetails.ItemToAdorn == null || adornerDetails.ItemBoundsToUse == null || adornerDetails.ItemBoundsToUse == dummyItem
            ? process
            : adornerDetails.ItemBoundsToUse;

        bool adornerAtTop = adornerDetails.AdornerAtTop && adornerDetails.ItemToAdorn == adornerDetails.ItemBoundsToUse;

        // A DataObject is unwrapped and handled by a second call, which recomputes the target
        // itself.
        if (data is DataObject dataObj && DragDropHelpers.GetDragDropData(dataObj, out DragDropWrapper wrapper))
        {
            PerformDragDrop(dropInfo, wrapper, copy);
            return;
        }

        if (data is DragDropWrapper dragDropWrapper)
        {
            // The copy flag is passed to Paste, so false moves the item instead of duplicating it.
            var newItem = itemToAdorn.Paste(dragDropWrapper.Item, adornerAtTop, copy);
            newItem.IsSelected = true;

            // Only a function made from a referenced item is logged as a created function.
            if (newItem is Function newFunction && IsReferencedDragItem(dragDropWrapper.Item))
            {
                DesignerAnalyticsSolutions.FunctionCreated(DesignerAnalyticsClient.Log, newFunction.ComponentType.FullName);
            }
        }
        else if (data is FunctionItemDescriptor functionDescriptor)
        {
            itemToAdorn.Paste(functionDescriptor, adornerAtTop, copy).IsSelected = true;
            DesignerAnalyticsSolutions.FunctionCreated(DesignerAnalyticsClient.Log, functionDescriptor.FullTypeName);
            // Publishes the dropped descriptor's name to FunctionDroppedObservable subscribers.
            FunctionDroppedObservable.Subject.OnNext(functionDescriptor.Name);
        }
        else if (data is ServiceItemDescriptor serviceDescriptor)
        {
            // A service drop runs the new-service command; the drop position is not used.
            SolutionCommands.NewService.Execute(serviceDescriptor, null);
        }
    }

    /// <summary>
    /// With add true, creates the subscription list and subscribes; with false, disposes and clears
    /// it.
    /// </summary>
    private void ModifyRxSubscriptions(bool add)
    {
        if (add)
        {
            rxSubscriptions = new List<IDisposable>();

            // Update this process's tab header on a change to the process
            rxSubscriptions.Add(
                controller.UIController.AllPropertyChanges.Subscribe(args =>
                {
                    // Raised for every model change, not only changes to this process.
                    OnPropertyChanged(nameof(Header));
                    if (args.PropertyName == nameof(ProcessBase.Functions) || args.PropertyName == nameof(Function.ExecutionPaths))
                    {
                        // Redraw the place holders, using a timer to allow time to draw. Without the DispatcherTimer, the place holders
                        // appear in previous locations (when items are inserted in a different rather than at the end).
                        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(TimeToAnimate) };
                        timer.Tick += PlaceholderRefreshTimer_Tick;
                        timer.Start();
                    }
                })
            );

            // Update the IsEventEmpty and IsProcessEmpty properties in the ViewModel when the top level functions change
            rxSubscriptions.Add(
                controller.UIController.AllPropertyChanges
                    .Where(args =>
                        typeof(Lanmeno.Beltaro.Domain.ProcessBase).IsAssignableFrom(args.Owner.GetType()) &&
                        args.PropertyName == nameof(ProcessBase.Functions) &&
                        args.IsCollectionProperty
                    )
                    .Subscribe(args =>
                    {
                        OnPropertyChanged(nameof(IsEventEmpty));
                        OnPropertyChanged(nameof(IsProcessEmpty));
                        OnPropertyChanged(nameof(FunctionsEmpty));
                    })
            );

            // Clear read mode highligting if ExecutionPath or Function has been added or deleted via the controls
            rxSubscriptions.Add(
                controller.UIController.AllPropertyChanges
                    .Where(args =>
                        typeof(Lanmeno.Beltaro.Domain.FunctionContainer).IsAssignableFrom(args.Owner.GetType()) &&
                        (args.PropertyName == nameof(ProcessBase.Functions) ||
                         args.PropertyName == nameof(Function.ExecutionPaths)) &&
                        args.IsCollectionProperty
                    )
                    .Subscribe(args =>
                    {
                        // Read mode is reset only when it currently belongs to this process.
                        if (controller.ReadModeProcessId == process.Id)
                        {
                            controller.ResetReadModeProcessId();
                        }
                    })
            );
        }
        else
        {
            foreach (var subscription in rxSubscriptions)
            {
                subscription.Dispose();
            }
            rxSubscriptions.Clear();
            rxSubscriptions = null;
        }
    }

    /// <summary>
    /// Stops the timer so it fires once, then refreshes the whole process's placeholders;
    /// TreeListView must already be set.
    /// </summary>
    private void PlaceholderRefreshTimer_Tick(object sender, EventArgs e)
    {
        (sender as DispatcherTimer).Stop();
        RefreshPlaceHolderAdorners(TreeListView);
    }

    /// <summary>
    /// False when the row's parent is a collapsed execution path, true otherwise, including rows
    /// with no UIItem.
    /// </summary>
    private static bool AllowDragDropAdorner(TreeListViewItem treeListViewItem)
    {
        var uiItem = treeListViewItem.DataContext as UIItem;
        if (uiItem?.Parent is ExecutionPath { IsExpanded: false })
        {
            return false;
        }

        return true;
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is passed.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    /// <summary>
    /// Scrolls one line while the cursor is within 10 units of an edge. Example: tree height 400
    /// and Y 395 gives |395 - 400| = 5, so LineDown; Y 3 gives LineUp. Nothing happens if no scroll
    /// viewer was found.
    /// </summary>
    private void UpdateScrollOffset(IDropInfo dropInfo)
    {
        if (Math.Abs(dropInfo.DropPosition.Y - TreeListView.ActualHeight) < ScrollViewerThreshold)
        {
            treeViewScrollViewer.Value?.LineDown();
        }
        else if (Math.Abs(dropInfo.DropPosition.Y) < ScrollViewerThreshold)
        {
            treeViewScrollViewer.Value?.LineUp();
        }
    }
}
