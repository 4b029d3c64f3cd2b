/*
 * Hosts the solution tree and turns mouse, keyboard and focus events into selection updates,
 * process tabs and in-place renaming. A single click or arrow-key move onto a process opens it in
 * a read-mode viewing tab, first closing any earlier read-mode tab that
 * MarkReadModeProcessTabForClose flagged. A double click opens the full process designer instead.
 * A timer set to the system double-click time starts a rename when an item that was already
 * selected is clicked again without a double click. The click handlers share isSingleClick,
 * selectedItemBeforeClick, nameEditedItem and shouldCloseReadModeProcessTab.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Controls.CustomSelectionTreeView;
using SolutionRenameException = Lanmeno.IxnoTo.Api.Model.Solution.SolutionRenameException;

namespace Lanmeno.IxnoTo.UI.Controls.SolutionControl
{
    /// <summary>
    /// Interaction logic for SolutionControl.xaml
    /// </summary>
    internal partial class SolutionControl : UserControl
    {
        /// <summary>
        /// Supplies the current object, the MainView tab operations, the read-mode process id and
        /// the debug state.
        /// </summary>
        private readonly MainViewController controller;

        /// <summary>
        /// Set from ClickCount on every mouse press and read on left-button release, so only the
        /// first click of a double click opens a viewing tab.
        /// </summary>
        private bool isSingleClick = true;
        /// <summary>
        /// Set or cleared by MarkReadModeProcessTabForClose, and consumed and always reset by
        /// CloseReadModeProcessTab.
        /// </summary>
        private bool shouldCloseReadModeProcessTab;

        /// <summary>
        /// Holds the selection as it was before the press, and only when the tree already had
        /// keyboard focus; a rename starts only if the timer tick finds this same item still
        /// selected.
        /// </summary>
        private object selectedItemBeforeClick;
        /// <summary>
        /// Holds the item currently being renamed, or null; only one item is edited at a time.
        /// </summary>
        private IInPlaceNameEditorItem nameEditedItem;
        private readonly DispatcherTimer singleClickTimer;

        public SolutionControl(MainViewController controller)
        {
            // The callback uses SolutionTreeView, which is assigned only when InitializeComponent
            // runs below.
            DataContext = new ControlVM(controller, () =>
            {
                SolutionTreeView.RefreshLayout();
            });

            this.controller = controller;
            // Entering debug mode discards any rename in progress without applying it.
            controller.DebugModeEntered += Controller_DebugModeEntered;


            InitializeComponent();


            GotFocus += SolutionControl_GotFocus;

            // Because the interval equals the double-click time, a second click arrives before the
            // tick and stops the timer, so a double click never starts a rename.
            singleClickTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(UIHelpers.GetMouseDoubleClickTime()),
            };
            singleClickTimer.Tick += SingleClickTimer_Tick;
        }

        private void SolutionControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Re-checks whether the read-mode tab is stale, then publishes the tree's selection as
            // the current object, or null if it is not a UIItem.
            MarkReadModeProcessTabForClose();
            controller.UIController.CurrentObject = SolutionTreeView.SelectedItem as UIItem;
        }

        internal void ClearAllSelectedNodes()
        {
            // While keyboard focus is inside the tree, the call leaves the selection alone.
            if (SolutionTreeView.IsKeyboardFocusWithin == false)
            {
                ClearTreeViewItemsControlSelection(SolutionTreeView.Items, SolutionTreeView.ItemContainerGenerator);
            }
        }

        internal void SelectNode(UIItem namedItem)
        {
            if (namedItem == null) return;

            // Only the immediate parent is expanded, so a deeper node whose grandparents are
            // collapsed stays hidden.
            if (namedItem.Parent != null)
            {
                namedItem.Parent.IsExpanded = true;
            }

            namedItem.IsSelected = true;
            // Forces item containers to be generated so that the focus and selection act on a
            // realized node.
            SolutionTreeView.UpdateLayout();
            SolutionTreeView.Focus();

            var isAProcessSelected = namedItem is ProcessBase;

            controller.MainView.SetIsItemInSolutionExplorerSelectedToTabs(!isAProcessSelected);

            if (isAProcessSelected)
            {
                controller.MainView.SetThisProcessIsSelectedInSolutionExplorer(namedItem.Name);
            }
            else
            {
                controller.MainView.SetThisProcessIsSelectedInSolutionExplorer(false);
            }
        }

        #region UI EventHandlers    

        private void SolutionTreeView_KeyUp(object sender, KeyEventArgs e)
        {
            // F2 renames the selected item when it supports in-place editing.
            if (e.Key == Key.F2)
            {
                if (SolutionTreeView.SelectedItem is IInPlaceNameEditorItem selectedItem)
                {
                    StartEditingName(selectedItem);
                }
            }

            // Navigation keys are ignored during a rename so that caret movement in the editor
            // does not switch tabs. KeyUp fires after the selection has moved, and a non-process
            // source gives null, so no tab opens.
            if (nameEditedItem == null || !nameEditedItem.IsEditingName)
            {
                if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.Home || e.Key == Key.End)
                {
                    CloseReadModeProcessTab();
                    OpenProcessTabForViewing(GetProcessBaseFromEventSource(e.OriginalSource));
                }
            }
        }

        private void SolutionTreeView_Selected(object sender, RoutedEventArgs e)
        {
            // When the view model sets this flag, programmatic selection changes skip all tab and
            // focus side effects.
            if (!((ControlVM)DataContext).IgnoreSolutionTreeSelection)
            {
                if (e.OriginalSource is TreeViewItem tvi)
                {
                    tvi.BringIntoView();
                    tvi.Focus();

                    MarkReadModeProcessTabForClose();

                    controller.UIController.CurrentObject = tvi.DataContext as UIItem;
                    var process = controller.UIController.CurrentObject as ProcessBase;
                    var isAProcessSelected = process != null;

                    controller.MainView.SetIsItemInSolutionExplorerSelectedToTabs(!isAProcessSelected);

                    if (isAProcessSelected)
                    {
                        controller.MainView.SetThisProcessIsSelectedInSolutionExplorer(process.Name);
                    }
                    else
                    {
                        controller.MainView.SetThisProcessIsSelectedInSolutionExplorer(false);
                    }
                }
            }
        }

        private void SolutionTreeView_PreviewMouseDown(object sender, MouseButtonEventArgs eventArgs)
        {
            //Cancel selected item single click timer.
            singleClickTimer.Stop();

            var originalSource = eventArgs.OriginalSource as DependencyObject;

            var parent = UIHelpers.FindParent<TreeViewItem>(originalSource);

            // A press outside any item commits a pending rename and forgets the earlier selection.
            if (parent == null)
            {
                StopEditingName(true);
                selectedItemBeforeClick = null;
                return;
            }

            // Captured before the selection below changes, so it records what was selected before
            // this click.
            selectedItemBeforeClick = SolutionTreeView.IsKeyboardFocusWithin ? SolutionTreeView.SelectedItem : null;

            if (parent.IsSelected)
            {
                controller.UIController.CurrentObject = parent.DataContext as UIItem;
            }
            else
            {
                parent.IsSelected = true;
            }

            isSingleClick = eventArgs.ClickCount == 1;

            // Right clicks still select the item above, then are marked handled so the press goes
            // no further.
            if (eventArgs.ChangedButton == MouseButton.Right)
            {
                eventArgs.Handled = true;
            }
        }

        private void SolutionTreeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isSingleClick)
            {
                CloseReadModeProcessTab();
                OpenProcessTabForViewing(GetProcessBaseFromEventSource(e.OriginalSource));
            }

            //Enable single click timer when cursor is released, in case if user makes empty click on the same selected item then edit box appear.
            singleClickTimer.Start();
        }

        private void SolutionTreeViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource;


            // For content elements such as text runs, climbs the content parents to the hosting
            // FrameworkElement.
            FrameworkElement GetUIElement(object originalSource)
            {
                if (originalSource is FrameworkElement element) return element;

                FrameworkContentElement newOriginalSource = (FrameworkContentElement)originalSource;
                while (newOriginalSource.Parent is FrameworkContentElement parent) newOriginalSource = parent;

                return (FrameworkElement)newOriginalSource.Parent;
            }


            //Cancel selected item single click timer.
            singleClickTimer.Stop();
            selectedItemBeforeClick = null;

            if (e.ChangedButton != MouseButton.Left) return;
            
            ProcessBase clickedProcess = GetUIElement(originalSource).DataContext as ProcessBase;
            
            if (clickedProcess != null)
            {
                // If the read-mode tab is being double-clicked, its id is reset so it is not later
                // closed as a preview tab.
                if (clickedProcess.Id == controller.ReadModeProcessId)
                {
                    controller.ResetReadModeProcessId();
                }
                controller.MainView.GetProcessDesignerAndSetIfNotExists(clickedProcess);
                SolutionTreeView.Focus();
                return;
            }
        }

        private void Controller_DebugModeEntered(object sender, System.EventArgs e)
        {
            StopEditingName(false);
        }

        private void SingleClickTimer_Tick(object sender, System.EventArgs e)
        {
            // One-shot: each release rearms the timer, and each tick stops it.
            singleClickTimer.Stop();
            if (SolutionTreeView.SelectedItem is IInPlaceNameEditorItem checkItem && checkItem == selectedItemBeforeClick)
            {
                StartEditingName(checkItem);
            }
        }

        #endregion

        #region Name editor EventHandlers

        private void NameEditorTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the editor appears, all of its text is selected so that typing replaces the old
            // name.
            if ((bool)e.NewValue)
            {
                (sender as TextBox).SelectionStart = 0;
                (sender as TextBox).SelectionLength = (sender as TextBox).Text.Length;
                (sender as TextBox).Focus();
            }
        }

        private void NameEditorTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving focus away commits the edit.
            StopEditingName(true);
            selectedItemBeforeClick = null;
        }

        private void NameEditorTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return commits and Escape discards.
            if (e.Key == Key.Return)
            {
                StopEditingName(true);
            }
            else if (e.Key == Key.Escape)
            {
                StopEditingName(false);
            }
        }

        #endregion

        #region Methods for name editing

        private void StartEditingName(IInPlaceNameEditorItem item)
        {
            // No renaming while debugging.
            if (controller.IsDebugging)
                return;

            // Starting on a different item discards the current edit without applying it, and
            // asking again for the same item does nothing.
            if (nameEditedItem != null && nameEditedItem.IsEditingName)
            {
                if (nameEditedItem == item) return;
                StopEditingName(false);
            }

            nameEditedItem = item;
            nameEditedItem.IsEditingName = true;
        }

        private void StopEditingName(bool applyChange)
        {
            void ClearNameEdit()
            {
                nameEditedItem.IsEditingName = false;
                nameEditedItem = null;
            }

            if (nameEditedItem == null)
                return;

            try
            {
                // An invalid name is dropped silently, and the item leaves edit mode through
                // ClearNameEdit below.
                if (applyChange && nameEditedItem.IsNameValid(nameEditedItem.EditedName))
                {
                    nameEditedItem.Name = nameEditedItem.EditedName;
                }
            }
            catch (SolutionRenameException e)
            {
                // Edit mode is cleared before the message box so that the item is not left
                // editing; other exception types propagate without clearing it.
                ClearNameEdit();
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ClearNameEdit();
        }

        #endregion

        private void OpenProcessTabForViewing(ProcessBase processElement)
        {
            if (processElement != null)
            {
                // Checked before GetProcessDesignerAndSetIfNotExists creates a designer, so only a
                // newly created ProcessControlDockContent tab is recorded as read mode and already
                // open tabs never become read mode.
                var firstTimeOpening = controller.MainView.GetItemDesigner(processElement) == null;
                var processControl = controller.MainView.GetProcessDesignerAndSetIfNotExists(processElement);
                if (firstTimeOpening && processControl is ProcessControlDockContent)
                {
                    controller.AssignNewReadModeProcessId(processElement.Id);
                }
                SelectNode(processElement);
            }
        }

        private void MarkReadModeProcessTabForClose()
        {
            // Clears a stale flag once no read-mode process exists.
            if (shouldCloseReadModeProcessTab && controller.ReadModeProcessId == null)
            {
                shouldCloseReadModeProcessTab = false;
            }

            // A process selection flags the read-mode tab for closing only if that tab shows a
            // different process. A non-process selection leaves the flag unchanged.
            if (SolutionTreeView.SelectedItem is ProcessBase)
            {
                var selectedItem = (ProcessBase)SolutionTreeView.SelectedItem;

                if (controller.ReadModeProcessId != null)
                {
                    if (selectedItem.Id != controller.ReadModeProcessId)
                    {
                        shouldCloseReadModeProcessTab = true;
                    }
                }
                else
                {
                    shouldCloseReadModeProcessTab = false;
                }
            }
        }

        private void CloseReadModeProcessTab()
        {
            if (shouldCloseReadModeProcessTab)
            {
                controller.CloseReadModeProcessEditorTab();
            }
            shouldCloseReadModeProcessTab = false;
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking inside the editor commits the rename.
            StopEditingName(true);
            selectedItemBeforeClick = null;
        }

        /// <summary>
        /// Depth-first pass over realized containers only; ContainerFromIndex returns null for
        /// items without a generated container, so their children are skipped.
        /// </summary>
        private static void ClearTreeViewItemsControlSelection(ItemCollection itemsCollection, ItemContainerGenerator itemsContainerGenerator)
        {
            if (itemsCollection != null && itemsContainerGenerator != null)
            {
                for (int index = 0; index < itemsCollection.Count; index++)
                {
                    if (itemsContainerGenerator.ContainerFromIndex(index) is TreeViewItem container)
                    {
                        ClearTreeViewItemsControlSelection(container.Items, container.ItemContainerGenerator);
                        container.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the process bound to the element or content element that raised the event, or
        /// null otherwise.
        /// </summary>
        private ProcessBase GetProcessBaseFromEventSource(object source) =>
            source switch
            {
                FrameworkElement fe when fe.DataContext is ProcessBase fePb => fePb,
                FrameworkContentElement fce when fce.DataContext is ProcessBase fcePb => fcePb,
                _ => null
            };
	}
}
