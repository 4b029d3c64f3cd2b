using System;
using System.Collections.Generic;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.DragDrop;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.IxnoTo.UI.Configuration;
using Lanmeno.IxnoTo.UI.Debug;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lanmeno.IxnoTo.UI.Controls.SolutionControl
{
    /// <summary>
    /// Controller for the Solution Control view.
    /// </summary>
    internal sealed class ControlVM : INotifyPropertyChanged,
                                       IDragSource, IDropTarget
    {
        /// <summary>
        /// State captured on the last valid DragOver and read by Drop, since Drop receives no
        /// button or effect of its own.
        /// </summary>
        private MouseButton dragButton;
        private DragDropEffects rightDragEffects;
        private DragDropEffects currentEffect = DragDropEffects.None;
        private string debuggedItemId;

        private readonly MainViewController controller;
        private readonly SolutionLayout layoutConfiguration;
        private bool isShowingInactiveProcessTabs;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlVM"/> class.
        /// </summary>
        public ControlVM(MainViewController controller, Action solutionLayoutLoaded)
        {
            this.controller = controller;
            layoutConfiguration = new SolutionLayout(controller.Context);

            // The tree is rebound first so the layout below is applied to the new solution's
            // nodes.
            this.controller.UIController.SolutionOpened += (path) =>
            {
                ChangeBroadcasterOnModelChangedEvent();
                LoadSolutionLayout(path, solutionLayoutLoaded);
            };
            this.controller.UIController.SolutionClosing += (path) =>
            {
                // Unless there were unsaved changes, save expanded ids of solution tree leaf nodes
                if (!this.controller.UIController.HasUnsavedChanges)
                    layoutConfiguration.SaveExpandedIds(path, Solution);
            };
            this.controller.UIController.SolutionClosed += (name, path) => ChangeBroadcasterOnModelChangedEvent();
            // A different current object may be a different service, so its started state is
            // re-read.
            this.controller.UIController.CurrentObjectChanged += (item) => NotifyPropertyChanged(nameof(IsSelectedServiceStarted));

            OpenCustomTypeEditorCommand = new DelegateCommand(OpenCustomTypeEditor);

            this.controller.SolutionDebugController.DebugModeEntered += (a, b) =>
            {
                NotifyPropertyChanged(nameof(IsDebugging));
                NotifyPropertyChanged(nameof(IsDebuggingSolution));
            };
            this.controller.SolutionDebugController.DebugModeExited += (a, b) =>
            {
                NotifyPropertyChanged(nameof(IsDebugging));
                NotifyPropertyChanged(nameof(IsDebuggingSolution));
                // Initialise debug state for all services
                foreach (var item in Solution.DomainItem.AllServices)
                    SetDebugState(item.Id);
            };
            // Each service lifecycle event recomputes that service's state from the debug
            // controller, not from the event itself.
            this.controller.SolutionDebugController.ServiceStarting += (a, e) => SetDebugState(e.ServiceId);
            this.controller.SolutionDebugController.ServiceStarted += (a, e) => SetDebugState(e.ServiceId);
            this.controller.SolutionDebugController.ServiceStartFailed += (a, e) => SetDebugState(e.ServiceId);
            this.controller.SolutionDebugController.ServiceStopped += (a, e) => SetDebugState(e.ServiceId);
            this.controller.SolutionDebugController.ServiceStopFailed += (a, e) => SetDebugState(e.ServiceId);
            this.controller.ComponentDebugController.DebugModeEntered += args =>
            {
                // Only component debugging sets DebuggedItemId; solution debugging leaves it
                // unchanged.
                DebuggedItemId = args.DebuggedItem.Id;
                NotifyPropertyChanged(nameof(IsDebugging));
            };
            this.controller.ComponentDebugController.DebugModeExited += () =>
            {
                DebuggedItemId = null;
                NotifyPropertyChanged(nameof(IsDebugging));
            };
        }

        /// <summary>
        /// Gets a value indicating whether a solution is loaded or not.
        /// </summary>
        public bool IsSolutionLoaded { get { return controller.UIController.IsSolutionLoaded; } }

        /// <summary>
        /// Gets the currently loaded <see cref="Solution"/>.
        /// </summary>
        public Lanmeno.IxnoTo.Api.Model.Solution Solution => controller.UIController.CurrentSolution;

        /// <summary>
        /// The debugged items identifier, if IsDebugging is set True.
        /// </summary>
        public string DebuggedItemId { get => debuggedItemId; private set { debuggedItemId = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Indicates whether the system is in debug mode.
        /// </summary>
        public bool IsDebugging { get { return controller.IsDebugging; } }

        /// <summary>
        /// Indicates whether the system is in debug mode for a solution.
        /// </summary>
        public bool IsDebuggingSolution { get { return controller.SolutionDebugController.IsDebugging; } }

        /// <summary>
        /// Indicates whether the currently selected service is started.
        /// </summary>
        public bool IsSelectedServiceStarted => controller.UIController.CurrentService?.DebugState == ServiceDebugState.Started;

        /// <summary>
        /// Indicates whether to override the event for solution tree selections.
        /// </summary>
        public bool IgnoreSolutionTreeSelection { get; private set; }

        /// <summary>
        /// Command that opens a Custom Type editor.
        /// </summary>
        public ICommand OpenCustomTypeEditorCommand { get; }

        /// <summary>
        /// Called to start the drag operation on <paramref name="dragInfo"/> when Drag and Drop is initiated.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            // Solutions, events and non-UIItem nodes get no Data, which leaves the drag with
            // nothing to carry even though CanStartDrag always returns true.
            if (!(dragInfo.SourceItem is UIItem)
                || dragInfo.SourceItem is Solution || dragInfo.SourceItem is Event)
                return;

            dragInfo.Effects = dragInfo.Effects | DragDropEffects.Copy | DragDropEffects.Move;
            // The wrapper lets the item be dropped into another designer process as well as this
            // one.
            dragInfo.Data = (dragInfo.SourceItem as UIItem).GetDragDropWrapper();

            // Processes and custom types can be dropped onto process tabs, so inactive tabs are
            // shown; the flag makes RemoveTabDragDropIndicators undo this exactly once.
            if (dragInfo.SourceItem is Process || dragInfo.SourceItem is CustomType)
            {
                isShowingInactiveProcessTabs = true;
                controller.ShowInactiveProcessTabsForDragDrop();
            }
        }

        /// <summary>
        /// Called on <paramref name="dragInfo"/> to retrieve if Drag and Drop is possible/allowed from the object
        /// that it represents. Returns <see langword="true"/> if drag and drop can be performed.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo) => true;

        /// <summary>
        /// Called on <paramref name="dragInfo"/> to check if an exception thrown by calling the <see cref="StartDrag" />
        /// method can be ignored. Returns <see langword="true" /> if the exception can be ignored.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception) => true;

        /// <summary>
        /// Called on <paramref name="dropInfo"/> to indicate that the given item was dropped on the drop target.
        /// </summary>
        public void Dropped(IDropInfo dropInfo)
        {
            // Both a drop and a cancel clear the tab indicators.
            RemoveTabDragDropIndicators();
        }

        /// <summary>
        /// Called on <paramref name="dragInfo"/> when the data object was dropped somewhere else then a drop target.
        /// The <paramref name="operationResult"/> can have multiple reasons, cancel, none, other. When the object is dragged
        /// with the right or middle mouse button, you need to check if the effect is currently <see cref="DragDropEffects.None"/>.
        /// </summary>
        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        /// <summary>
        /// Called when Drag and Drop operation has been cancelled. E.g. by pressing Escape.
        /// </summary>
        public void DragCancelled()
        {
            RemoveTabDragDropIndicators();
        }

        /// <summary>
        /// Called on <paramref name="dropInfo"/> when the dragged item is moved over the drop target.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (IsValidDragDrop(dropInfo, out var effect, out var allowedRightDragEffects))
            {
                // Only a valid DragOver overwrites the stored effect, button and right-drag
                // effects; an invalid one leaves the previous values in place.
                dropInfo.Effects = currentEffect = effect;
                dragButton = DragDropHelpers.GetDragButton(dropInfo);
                rightDragEffects = allowedRightDragEffects;
            }
            else
                dropInfo.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Removes the drag and drop indicators from the process tabs, if they are being shown.
        /// </summary>
        private void RemoveTabDragDropIndicators()
        {
            if (isShowingInactiveProcessTabs)
            {
                isShowingInactiveProcessTabs = false;
                controller.RemoveProcessTabDragDropIndicators();
            }
        }

        private bool IsValidDragDrop(IDropInfo dropInfo, out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects)
        {
            // Both outputs start as None so every early false leaves them None.
            currentEffect = allowedRightDragEffects = DragDropEffects.None;

            // Drops are refused while debugging or with no solution. DragInfo is read later for
            // the source's allowed effects, so a drop without it is refused.
            if (controller.IsDebugging || !controller.UIController.IsSolutionLoaded || dropInfo.DragInfo == null)
                return false;

            var target = dropInfo.TargetItem as UIItem;

            // A service template always creates a new service, so Copy is the only effect and the
            // target may be null.
            if (dropInfo.Data is ServiceItemDescriptor)
            {
                currentEffect = allowedRightDragEffects = DragDropEffects.Copy;
                return true;
            }

            if (dropInfo.Data is DragDropWrapper wrapper)
                return IsValidDragDropForDragDropWrapper(wrapper, target, dropInfo, out currentEffect, out allowedRightDragEffects);

            // Data from another process arrives as a DataObject; the wrapper is extracted and
            // checked the same way.
            if (dropInfo.Data is DataObject dataObject && DragDropHelpers.GetDragDropData<DragDropWrapper>(dataObject, out wrapper))
                return IsValidDragDropForDragDropWrapper(wrapper, target, dropInfo, out currentEffect, out allowedRightDragEffects);

            return false;
        }

        private bool IsValidDragDropForDragDropWrapper(DragDropWrapper wrapper, UIItem targetItem, IDropInfo dropInfo, out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects)
        {
            DragDropEffects leftTarget, rightTarget;
            currentEffect = allowedRightDragEffects = DragDropEffects.None;
            leftTarget = rightTarget = DragDropEffects.None;

            // A null target (drop on empty space) fails AllowDrop, so wrapped items need a folder,
            // test project or solution under the pointer.
            if (AllowDrop(wrapper.Item, targetItem))
            {
                allowedRightDragEffects = leftTarget = DragDropEffects.Copy;

                // The item comes from another designer process and is not in this tree, so it can
                // only be copied, never moved.
                if (!wrapper.IsInSameWindowsProcess())
                {
                    rightTarget = DragDropEffects.Copy;
                }
                else
                {
                    // The lookup and Parent are used only in the same-process branch, where the
                    // dragged item exists in this tree.
                    var wrappedItem = controller.UIController.Get(wrapper.Item.Id);
                    // Ctrl gives Copy only if the source offered Copy. The checks run in order: a
                    // target inside the dragged item's own subtree refuses everything, and
                    // dropping onto the item itself or onto its current parent refuses only the
                    // no-op Move, so Copy stays available.
                    if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) && dropInfo.DragInfo.Effects.HasFlag(DragDropEffects.Copy))
                        rightTarget = DragDropEffects.Copy;
                    else if (IsAncestor(targetItem, wrapper.Item.Id))
                        leftTarget = allowedRightDragEffects = rightTarget = DragDropEffects.None;
                    else if (wrappedItem.Id == targetItem.Id || wrappedItem.Parent.Id == targetItem.Id)
                        rightTarget = DragDropEffects.None;
                    else
                    {
                        rightTarget = DragDropEffects.Move;
                        // Move is added to the popup options only here, so the right-drag menu
                        // offers Move only when a real move is possible.
                        allowedRightDragEffects |= DragDropEffects.Move;
                    }
                }
            }

            // A left-button drag takes rightTarget (Move by default, Copy with Ctrl, None when
            // dropped on itself or its current parent), while a right-button drag takes
            // leftTarget, which is Copy whenever the drop is allowed because the popup then picks
            // the real operation. With neither button flagged, nothing is accepted.
            if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.LeftMouseButton))
                return (currentEffect = rightTarget) != DragDropEffects.None;
            else if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.RightMouseButton))
                return (currentEffect = leftTarget) != DragDropEffects.None;

            return false;
        }

        /// <summary>
        /// Called on <paramref name="dropInfo"/> to perform the drop operation.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                // A right-button drop only opens a Copy/Move menu; the operation runs later from
                // the menu click. A left-button drop copies unless Move was the effect chosen
                // during DragOver.
                if (dragButton == MouseButton.Right)
                    DisplayDragDropPopup(dropInfo);
                else
                    PerformDragDrop(dropInfo.Data, dropInfo.TargetItem as UIItem,
                        !currentEffect.HasFlag(DragDropEffects.Move));
            }
            catch (Exception ex)
            {
                // Drop errors are shown to the user instead of escaping into the drag-and-drop
                // framework.
                MessageBox.Show(ex.Message, "Drop failure", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns whether the specified <paramref name="item"/> is an ancestor of the item with Id <paramref name="ancestorId"/>.
        /// </summary>
        private bool IsAncestor(UIItem item, string ancestorId)
        {
            // Only the parent chain is checked, not the item itself; the same-id case is handled
            // by the caller.
            if (item.Parent == null)
                return false;
            if (item.Parent.Id == ancestorId)
                return true;
            return IsAncestor(item.Parent, ancestorId);
        }

        /// <summary>
        /// Returns whether the specified <paramref name="item"/> can be added to the parent <paramref name="target"/>.
        /// </summary>
        private bool AllowDrop(Domain.DomainItem item, UIItem target)
        {
            bool validTarget = target is Solution || target is Api.Model.Folder || target is Api.Model.TestProject;
            bool validItem = item is Domain.Process || item is Domain.Folder || item is Domain.Service || item is Domain.CustomType;
            return validTarget && validItem;
        }

        /// <summary>
        /// Performs the drop of the dragged item on the specified <paramref name="targetItem"/>. If the <paramref name="copy"/>
        /// be a copy, it will be done, otherwise it will be a move.
        /// </summary>
        private void PerformDragDrop(object dropObject, UIItem targetItem, bool copy = false)
        {
            // A DataObject is unwrapped and re-dispatched as a plain wrapper.
            if (dropObject is DataObject dataObject && DragDropHelpers.GetDragDropData<DragDropWrapper>(dataObject, out var wrapper))
                PerformDragDrop(wrapper, targetItem, copy);
            else if (dropObject is DragDropWrapper)
            {
                try
                {
                    (dropObject as DragDropWrapper).ValidateRequiredPlugins(controller.UIController.PluginManager.Plugins);

                    // The pasted item is selected and expanded so the user sees where it landed.
                    var newItem = targetItem.Paste((dropObject as DragDropWrapper).Item, false, copy);
                    newItem.IsSelected = true;
                    newItem.IsExpanded = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else if (dropObject is ServiceItemDescriptor)
            {
                // If no target item is given, use open solution
                if (targetItem == null)
                    targetItem = controller.UIController.CurrentSolution;

                // Find solution folder parent
                var targetParent = FindParent<Folder>(targetItem) ?? FindParent<Solution>(targetItem) as UIItem;

                Service newService = null;
                if (targetParent is Solution targetSolution)
                    newService = targetSolution.AddService(dropObject as ServiceItemDescriptor);
                else if (targetParent is Folder targetFolder)
                    newService = targetFolder.AddService(dropObject as ServiceItemDescriptor);

                if (newService != null)
                {
                    newService.IsExpanded = true;
                    newService.IsSelected = true;
                }
            }
        }

        private void DisplayDragDropPopup(IDropInfo dropInfo)
        {
            var contextMenu = new ContextMenu();

            // Copy menu item
            if ((rightDragEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                var copyMenuItem = new MenuItem() { Header = "Copy", Icon = new ContentControl() { Template = controller.GetImage(AppIcon.Copy) } };
                // The handler captures dropInfo and runs after Drop has returned.
                copyMenuItem.Click += (_, _) => PerformDragDrop(dropInfo.Data, dropInfo.TargetItem as UIItem, true);
                contextMenu.Items.Add(copyMenuItem);
            }

            // Move menu item
            if ((rightDragEffects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                var moveMenuItem = new MenuItem() { Header = "Move", Icon = new ContentControl() { Template = controller.GetImage(AppIcon.Move) } };
                moveMenuItem.Click += (a, b) => PerformDragDrop(dropInfo.Data, dropInfo.TargetItem as UIItem, false);
                contextMenu.Items.Add(moveMenuItem);
            }

            // Some items had been added to the menu? Display it.
            if (contextMenu.Items.Count > 0)
            {
                contextMenu.Items.Add(new Separator());
                // Cancel has no handler; choosing it only closes the menu.
                contextMenu.Items.Add("Cancel");
                contextMenu.IsOpen = true;
                contextMenu.Placement = PlacementMode.MousePoint;
            }
        }

        /// <summary>
        /// Fires the PropertyChanged event for the specified property for setting Broadcaster.OnModelChanged.
        /// </summary>
        private void ChangeBroadcasterOnModelChangedEvent()
        {
            // Rebinding the tree raises selection changes; the flag lets them be ignored, and
            // finally clears it even if a handler throws.
            IgnoreSolutionTreeSelection = true;
            try
            {
                NotifyPropertyChanged(nameof(Solution));
            }
            finally
            {
                IgnoreSolutionTreeSelection = false;
            }

            // Raised after the flag is cleared, so handlers of this change see normal selection
            // handling.
            NotifyPropertyChanged(nameof(IsSolutionLoaded));
        }

        /// <summary>
        /// Loads the Solution control layout.
        /// </summary>
        private void LoadSolutionLayout(string solutionFilePath, Action solutionLayoutLoaded)
        {
            // With no solution loaded the callback is never invoked.
            if (!IsSolutionLoaded)
                return;

            // We need to set expanded node Ids on UI thread so use 'Invoke' to guarantee that
            Application.Current.Dispatcher.Invoke(() =>
            {
                // With no saved layout an empty set is applied.
                var expandedIds = new HashSet<string>();

                // Load expanded solution tree leaf nodes
                if (layoutConfiguration.TryLoadExpandedIds(solutionFilePath, out var leafIds))
                    expandedIds = leafIds;

                Solution.SetExpandedItems(expandedIds);

                // The callback runs only after the expanded state has been applied.
                solutionLayoutLoaded?.Invoke();
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Notifies a property change event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName lets a setter raise the event for its own property without naming it.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void OpenCustomTypeEditor()
        {
            if (controller.UIController.CurrentObject is CustomType customType)
                controller.UIController.OpenCustomTypeEditor(customType, null);
        }

        /// <summary>
        /// The item itself counts if it is a T; otherwise the nearest matching ancestor is
        /// returned, or null.
        /// </summary>
        private static UIItem FindParent<T>(UIItem item) where T : UIItem
        {
            if (item is T)
                return item;
            if (item.Parent != null)
            {
                var parent = FindParent<T>(item.Parent);
                if (parent != null)
                    return parent;
            }
            return null;
        }

        private void SetDebugState(string serviceId)
        {
            var uiService = controller.UIController.Get<Service>(serviceId);

            // Running maps to Started, active but not running to Stopped, anything else to
            // NotStarted.
            uiService.DebugState =
                controller.SolutionDebugController.IsServiceRunning(uiService.DomainItem) ? ServiceDebugState.Started :
                controller.SolutionDebugController.IsServiceActive(uiService.DomainItem) ? ServiceDebugState.Stopped :
                ServiceDebugState.NotStarted;

            NotifyPropertyChanged(nameof(IsSelectedServiceStarted));
        }
    }
}
