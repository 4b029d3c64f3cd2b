/*
 * Acts as the view model behind the solution tree. It refreshes tree bindings and restores or
 * saves the expanded-node layout when the controller reports that a solution opened, is closing or
 * closed. It is also the drag source and drop target for tree items and for service descriptors
 * dragged in from outside the tree. DragOver works out the allowed effects and stores the mouse
 * button and effects in fields, and Drop later reads them. A left-button drop runs at once, while
 * a right-button drop opens a Copy/Move menu built from those stored effects.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Helpers;
using Lanmeno.IxnoTo.API.DragDrop;
using System.Windows.Input;
using System.Windows.Controls;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Plugin.UI.Helpers;
using Lanmeno.IxnoTo.API;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Lanmeno.IxnoTo.Process.Controls.SolutionControl
{
    public class ControlVM : INotifyPropertyChanged, IDragSource, IDropTarget
    {
        #region Fields

        /// <summary>
        /// Written only by DragOver when it finds a valid drop, and read later by Drop and
        /// DisplayDragDropPopup; an invalid DragOver leaves the values from the previous valid one.
        /// </summary>
        private MouseButton dragButton;
        private DragDropEffects rightDragEffects;
        private DragDropEffects currentEffect;

        private readonly MainViewController controller;
        private readonly SolutionLayoutConfiguration layoutConfiguration;

        #endregion

        #region Constructors

        /// <summary>
        /// The solutionLayoutLoaded callback runs only after the expanded layout has been applied
        /// on the UI dispatcher, and only when a solution is actually loaded.
        /// </summary>
        public ControlVM(MainViewController controller, Action solutionLayoutLoaded)
        {
            this.controller = controller;
            this.layoutConfiguration = new SolutionLayoutConfiguration(controller.Context);

            this.controller.UIController.SolutionOpened += (string path) =>
            {
                ChangeBroadcasterOnModelChangedEvent();
                LoadSolutionLayout(path, solutionLayoutLoaded);
            };
            this.controller.UIController.SolutionClosing += (path) =>
            {
                // The expanded-node layout is written only when the solution has no unsaved
                // changes; otherwise the previously stored layout is kept.
                if (!controller.UIController.HasUnsavedChanges)
                {
                    layoutConfiguration.SaveExpandedIds(path, Solution);
                }
            };
            // Closing only refreshes bindings; the layout was already handled in SolutionClosing.
            this.controller.UIController.SolutionClosed += (name, path) => ChangeBroadcasterOnModelChangedEvent();

            OpenCustomTypeEditorCommand = new DelegateCommand(OpenCustomTypeEditor);
        }

        #endregion

        #region Properties

        public bool IsSolutionLoaded => controller.UIController.IsSolutionLoaded;
        public Solution Solution => controller.UIController.CurrentSolution;
        public ICommand OpenCustomTypeEditorCommand { get; }
        /// <summary>
        /// True only while the Solution change notification is being raised, so selection-change
        /// handlers can tell a rebind apart from a user selection.
        /// </summary>
        public bool IgnoreSolutionTreeSelection { get; private set; }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName]string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion

        #region IDragSource Implementation

        public void StartDrag(IDragInfo dragInfo)
        {
            // Only UIItems can be dragged, and Solution, Project and Event nodes are excluded; for
            // any other source nothing is set on dragInfo.
            if (dragInfo.SourceItem is UIItem
                && !(dragInfo.SourceItem is Solution)
                && !(dragInfo.SourceItem is Project)
                && !(dragInfo.SourceItem is Event))
            {
                dragInfo.Effects |= DragDropEffects.Copy | DragDropEffects.Move;
                dragInfo.Data = (dragInfo.SourceItem as UIItem).GetDragDropWrapper();
            }
        }

        /// <summary>
        /// Filtering happens in StartDrag, so every drag is allowed to start here.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo) => true;

        /// <summary>
        /// Returns true for every exception passed in.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception) => true;

        public void Dropped(IDropInfo dropInfo) { }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo) { }

        public void DragCancelled() { }

        #endregion

        #region IDropTarget Implementation

        public void DragOver(IDropInfo dropInfo)
        {
            // Both button and effect are recorded together so that Drop can tell a right-button
            // drag (menu) from a left-button drag (direct action).
            if (IsValidDragDrop(dropInfo, out DragDropEffects effect, out DragDropEffects rightEffect))
            {
                dropInfo.Effects = currentEffect = effect;
                dragButton = DragDropHelpers.GetDragButton(dropInfo);
                rightDragEffects = rightEffect;
            }
            else
                dropInfo.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Checks run in order: a service descriptor from the design tool, then a tree wrapper,
        /// then a DataObject unpacked into a wrapper. Any drop is refused while debugging or when
        /// no solution is loaded.
        /// </summary>
        private bool IsValidDragDrop(IDropInfo dropInfo, out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects)
        {
            currentEffect = allowedRightDragEffects = DragDropEffects.None;
            // Cannot move anything while debugging
            if (controller.DebugMode || !controller.UIController.IsSolutionLoaded)
                return false;
            var targetUIItem = dropInfo.TargetItem as UIItem;

            if (dropInfo.Data is ServiceItemDescriptor descriptor)
                //Allow dropping service items into a specific item or when there is only one project in the solution
                return IsValidDragDropForServiceDescriptor(targetUIItem, out currentEffect, out allowedRightDragEffects);

            if (dropInfo.Data is DragDropWrapper wrapper)
                return IsValidDragDropForDragDropWrapper(wrapper, targetUIItem, dropInfo, out currentEffect, out allowedRightDragEffects);

            return dropInfo.Data is DataObject dataObj
                && DragDropHelpers.GetDragDropData(dataObj, out DragDropWrapper dragDropWrapper)
                && IsValidDragDropForDragDropWrapper(dragDropWrapper, targetUIItem, dropInfo, out currentEffect, out allowedRightDragEffects);
        }

        /// <summary>
        /// A null target means the drop landed outside any tree item and counts as the solution
        /// itself. For example, with two projects, a drop on empty space gives None; with one
        /// project it gives Move. A drop on the Solution node is refused, and any other item is
        /// accepted.
        /// </summary>
        private bool IsValidDragDropForServiceDescriptor(UIItem targetItem, out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects)
        {
            bool isOnlyOneProject = controller.UIController.CurrentSolution.Projects.Count == 1;
            bool isDropTargetSolution = targetItem is null;
            if ((!isDropTargetSolution && !(targetItem is Solution)) || (isDropTargetSolution && isOnlyOneProject))
                currentEffect = allowedRightDragEffects = DragDropEffects.Move;
            else
                currentEffect = allowedRightDragEffects = DragDropEffects.None;
            return currentEffect != DragDropEffects.None;
        }

        /// <summary>
        /// Right drags always offer Copy when AllowDrop passes, and Move is added only for a
        /// same-process move into a different container. For left drags the rules are: another
        /// process gives Copy; Ctrl held with a copyable source gives Copy; a target inside the
        /// dragged item gives None for everything; the item itself or its current parent gives
        /// None; otherwise Move. For example, dragging folder A onto its child B makes
        /// IsAncestor(B, A.Id) true, so everything is None.
        /// </summary>
        private bool IsValidDragDropForDragDropWrapper(DragDropWrapper wrapper, UIItem targetItem, IDropInfo dropInfo,
                                                       out DragDropEffects currentEffect, out DragDropEffects allowedRightDragEffects)
        {
            currentEffect = allowedRightDragEffects = DragDropEffects.None;
            var currentRightDragEffect = DragDropEffects.None;
            var currentLeftDragEffect = DragDropEffects.None;
            if (AllowDrop(wrapper.Item, targetItem))
            {
                currentRightDragEffect = allowedRightDragEffects = DragDropEffects.Copy;
                if (!wrapper.IsInSameWindowsProcess())
                {
                    // Cannot delete an item from a process belonging to a different session (meaning we cannot access the file)
                    currentLeftDragEffect = DragDropEffects.Copy;
                }
                else
                {
                    // Resolves the wrapped domain item to the live tree node so its Parent can be
                    // compared with the target.
                    var droppedItem = controller.UIController.Get(wrapper.Item.Id); //actual item in our solution
                    if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.ControlKey) && dropInfo.DragInfo.Effects.HasFlag(DragDropEffects.Copy))
                        currentLeftDragEffect = DragDropEffects.Copy;
                    // Cannot drag a folder into a child folder
                    else if (IsAncestor(targetItem, wrapper.Item.Id))
                        currentLeftDragEffect = currentRightDragEffect = currentEffect = allowedRightDragEffects = DragDropEffects.None;
                    // Cannot drag and move into same folder
                    else if (droppedItem.Id == targetItem.Id || droppedItem.Parent.Id == targetItem.Id)
                        currentLeftDragEffect = DragDropEffects.None;
                    else
                    {
                        currentLeftDragEffect = DragDropEffects.Move;
                        allowedRightDragEffects |= DragDropEffects.Move;
                    }
                }
            }

            // The left button is checked first; if neither button is pressed, the drop is
            // rejected.
            if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.LeftMouseButton))
            {
                currentEffect = currentLeftDragEffect;
                return currentLeftDragEffect != DragDropEffects.None;
            }
            else if (dropInfo.KeyStates.HasFlag(DragDropKeyStates.RightMouseButton))
            {
                currentEffect = currentRightDragEffect;
                return currentRightDragEffect != DragDropEffects.None;
            }
            return false;
        }

        /// <summary>
        /// copy is true whenever the stored effect lacks Move, such as a Ctrl-drag or a drag from
        /// another process. Exceptions from either path are shown in a message box.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                // We are using left button drop (copy must be accounted for, in case of moves we don't have a copy in data as it is cut from treeview)
                if (dragButton == MouseButton.Right)
                    DisplayDragDropPopup(dropInfo);
                else
                    PerformDragDrop(dropInfo.Data, dropInfo.TargetItem as UIItem, !currentEffect.HasFlag(DragDropEffects.Move));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Drop failure", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Walks up from the item's parent, so the item itself is not compared; a root node with no
        /// parent gives false.
        /// </summary>
        private bool IsAncestor(UIItem item, string ancestorId)
        {
            if (item.Parent is null)
                return false;
            if (item.Parent.Id == ancestorId)
                return true;
            return IsAncestor(item.Parent, ancestorId);
        }

        /// <summary>
        /// Only Project and Folder nodes can receive tree items, and only processes, folders,
        /// services and custom types can be dropped.
        /// </summary>
        private bool AllowDrop(Domain.DomainItem item, UIItem target)
        {
            bool isValidContainer = target is Project || target is Folder;
            bool isValidItem = item is Domain.Process || item is Domain.Folder || item is Domain.Service || item is Domain.CustomType;
            return isValidContainer && isValidItem;
        }

        /// <summary>
        /// A DataObject is unpacked and passed back through this method as a wrapper. Errors in the
        /// wrapper branch are shown here, so they do not reach Drop's handler.
        /// </summary>
        private void PerformDragDrop(object dropObject, UIItem targetItem, bool copy = false)
        {
            // Dragging a wrapped tree item packaged as a data object
            if (dropObject is DataObject dataObj && DragDropHelpers.GetDragDropData(dataObj, out DragDropWrapper dragDropWrapper))
                PerformDragDrop(dragDropWrapper, targetItem, copy);
            // Dragging a tree item within the main tree
            else if (dropObject is DragDropWrapper wrapper)
            {
                try
                {
                    // Plugin validation runs before Paste, so the tree is left unchanged if it
                    // throws.
                    wrapper.ValidateRequiredPlugins(controller.UIController.ComponentManager.Plugins);

                    // The pasted node is selected and expanded so that it becomes visible in the
                    // tree.
                    var addedItem = targetItem.Paste(wrapper.Item, false, copy);
                    addedItem.IsSelected = true;
                    addedItem.IsExpanded = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // Dragging an item from the design tool
            else if (dropObject is ServiceItemDescriptor itemDescriptor)
            {
                // With no target, the service goes to the project that comes first by name.
                if (targetItem is null)
                    targetItem = controller.UIController.CurrentSolution.Projects.OrderBy(proj => proj.Name).First();
                // Add to a folder handles adding into a project too
                targetItem = FindParent<Folder>(targetItem) ?? FindParent<Project>(targetItem);

                Service newService = null;
                if (targetItem is Project project)
                    newService = project.AddService(itemDescriptor);
                else if (targetItem is Folder folder)
                    newService = folder.AddService(itemDescriptor);

                if (newService != null)
                {
                    newService.IsExpanded = true;
                    newService.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The menu entries come from rightDragEffects stored by DragOver. Copy passes copy = true,
        /// and Move uses the default false.
        /// </summary>
        private void DisplayDragDropPopup(IDropInfo dropInfo)
        {
            var dragDropPopupMenu = new ContextMenu();

            // RIGHT DRAG COPY
            if ((rightDragEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                var copyMenuItem = new MenuItem();
                copyMenuItem.Header = "Copy";
                copyMenuItem.Icon = new ContentControl()
                {
                    Template = controller.GetImage(AppIcon.GitCopyBranchHovered)
                };
                copyMenuItem.Click += (sender, args) =>
                {
                    PerformDragDrop(dropInfo.Data, dropInfo.TargetItem as UIItem, true);
                };
                dragDropPopupMenu.Items.Add(copyMenuItem);
            }

            // RIGHT DRAG MOVE
            if ((rightDragEffects & DragDropEffects.Move) == DragDropEffects.Move)
            {
                var moveMenuItem = new MenuItem();
                moveMenuItem.Header = "Move";
                moveMenuItem.Icon = new ContentControl()
                {
                    Template = controller.GetImage(AppIcon.ArrowRightHover)
                };
                moveMenuItem.Click += (sender, args) => PerformDragDrop(dropInfo.Data, dropInfo.TargetItem as UIItem);
                dragDropPopupMenu.Items.Add(moveMenuItem);
            }

            // RIGHT DRAG END
            if (dragDropPopupMenu.Items.Count > 0)
            {
                // A menu is shown only when at least one action exists. The Cancel entry has no
                // handler and just lets the menu close.
                dragDropPopupMenu.Items.Add(new Separator());
                dragDropPopupMenu.Items.Add("Cancel");

                dragDropPopupMenu.IsOpen = true;
                dragDropPopupMenu.Placement = PlacementMode.MousePoint;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The finally block resets the flag even if a PropertyChanged handler throws.
        /// IsSolutionLoaded is raised after the flag is cleared.
        /// </summary>
        private void ChangeBroadcasterOnModelChangedEvent()
        {
            IgnoreSolutionTreeSelection = true;
            try
            {
                OnPropertyChanged(nameof(Solution));
            }
            finally
            {
                IgnoreSolutionTreeSelection = false;
            }
            OnPropertyChanged(nameof(IsSolutionLoaded));
        }

        private void LoadSolutionLayout(string solutionFilePath, Action solutionLayoutLoaded)
        {
            // Returns early when no solution is loaded, and in that case the callback is not
            // invoked.
            if(!IsSolutionLoaded)
                return;

            // Dispatcher.Invoke waits for the delegate, queued at ApplicationIdle priority so that
            // higher-priority dispatcher work runs first. Saved IDs are applied when they exist;
            // otherwise the defaults are used.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (layoutConfiguration.TryLoadExpandedIds(solutionFilePath, out HashSet<string> expandedReferences))
                    Solution.SetExpandedItems(expandedReferences);
                else
                    Solution.SetExpandedItems(GetDefaultExpandedIds());
                solutionLayoutLoaded?.Invoke();
            },DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The default expands only the project that comes first by name; a solution with no
        /// projects gets an empty set, so nothing is expanded.
        /// </summary>
        private HashSet<string> GetDefaultExpandedIds()
        {
            var expandedItemIds = new HashSet<string>();
            if (Solution.Projects.Any())
            {
                expandedItemIds.Add(Solution.Projects.OrderBy(proj => proj.Name).First().Id);
            }
            return expandedItemIds;
        }

        /// <summary>
        /// Does nothing unless the current object is a CustomType.
        /// </summary>
        private void OpenCustomTypeEditor()
        {
            if (controller.UIController.CurrentObject is CustomType customType)
                controller.UIController.OpenCustomTypeEditor(customType);
        }

        /// <summary>
        /// Returns the item itself if it is already a T; otherwise it returns the nearest ancestor
        /// of type T, or null once the root is passed.
        /// </summary>
        private static UIItem FindParent<T>(UIItem item) where T : UIItem
        {
            if (item is T) return item;
            if(item.Parent != null)
            {
                var result = FindParent<T>(item.Parent);
                if (result != null) return result;
            }
            return null;
        }
        #endregion
    }
}
