/*
 * Shows the current item in a property grid, keeps the grid in step with controller events, and
 * supplies the validation outcomes the grid asks for. When the current object changes, the grid's
 * selection is replaced. For a Function or Service, a per-item validation record is then built by
 * calling Validate; otherwise the last failed solution-wide record is used. Property changes on
 * the selected item reload the grid and rebuild that record. Debug mode disables the grid behind
 * an overlay whose context menu can stop debugging, and rename failures on the Name property are
 * reported in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Api.Validation;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.Wpf.PropertyGrid;
using Function = Lanmeno.IxnoTo.Api.Model.Function;
using Service = Lanmeno.IxnoTo.Api.Model.Service;
using ExecutionPath = Lanmeno.IxnoTo.Api.Model.ExecutionPath;
using Setting = Lanmeno.IxnoTo.Api.Model.Setting;
using ServiceFunction = Lanmeno.IxnoTo.Api.Model.ServiceFunction;
using SolutionRenameException = Lanmeno.IxnoTo.Api.Model.Solution.SolutionRenameException;
using Lanmeno.Wpf.PropertyGrid.PropertyEditing;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace Lanmeno.IxnoTo.UI.Controls.PropertyControl
{
    /// <summary>
    /// Interaction logic for PropertyControl.xaml
    /// </summary>
    partial class PropertyControl
    {
        private readonly MainViewController controller;
        
        /// <summary>
        /// True when no per-item record exists, so GetValidationRecord falls back to the
        /// solution-wide record.
        /// </summary>
        private bool useSolutionValidation;
        /// <summary>
        /// Holds the solution-wide record only while the last validation failed; it is null after a
        /// successful run.
        /// </summary>
        private ComplexValidationRecord solutionValidationRecord;
        private ComplexValidationRecord currentValidationRecord;

        /// <summary>
        /// Chains to the private constructor so InitializeComponent has created itemPropertyGrid
        /// and DisableBorder before the subscriptions below use them.
        /// </summary>
        public PropertyControl(MainViewController controller)
            : this()
        {
            this.controller = controller;
            this.controller.UIController.CurrentObjectChanged += UIController_CurrentObjectChanged;
            this.controller.UIController.NewObjectAdded += UIController_NewObjectAdded;
            this.controller.UIController.ValidationComplete += UIController_ValidationComplete;
            this.controller.DebugModeEntered += Controller_DebugModeEntered;
            this.controller.DebugModeExited += Controller_DebugModeExited;

            // The `is UIItem` test also rejects a null selection, so only changes whose owner Id
            // equals the selected item's Id cause a reload.
            this.controller.UIController.AllPropertyChanges
                .Where(args => itemPropertyGrid.SelectedObject is UIItem && (itemPropertyGrid.SelectedObject as UIItem).Id == args.Owner.Id)
                .Subscribe(_ =>
                {
                    RefreshSelectedObject();
                });

            // The grid calls UpdateValidations whenever a property entry is selected or
            // deselected, to get icons and messages.
            itemPropertyGrid.ValidateSelection += UpdateValidations;

            // Edits made in the grid go through the UIController as its transaction manager.
            itemPropertyGrid.TransactionManager = controller.UIController;
        }

        private PropertyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks up the grid entry by its display name; null when the selected object has no
        /// property shown as "Name".
        /// </summary>
        private PropertyItem NamePropertyItem => itemPropertyGrid.Properties.FirstOrDefault(p => p.DisplayName == "Name");

        private void UIController_ValidationComplete(bool isValid, ComplexValidationRecord solutionValidationRecord)
        {
            // A successful run clears the stored record, so outdated solution errors are not shown
            // afterwards.
            this.solutionValidationRecord = !isValid ? solutionValidationRecord : null;
        }

        /// <summary>
        /// The grid is reloaded first, then the per-item record is rebuilt so its messages match
        /// the new values.
        /// </summary>
        private void RefreshSelectedObject()
        {
            // Re-sync the property grid
            itemPropertyGrid.DoReload(true);

            if (itemPropertyGrid.SelectedObject is UIItem)
            {
                RefreshCurrentValidationRecord((itemPropertyGrid.SelectedObject as UIItem).Id);
            }
        }

        private void UIController_CurrentObjectChanged(UIItem currentObject)
        {
            SetCurrentObject(currentObject);
            // When the selection is cleared, a null Id matches nothing, so the per-item record
            // stays null and the solution record is used.
            RefreshCurrentValidationRecord(currentObject?.Id);
        }

        private void UIController_NewObjectAdded(UIItem newObject)
        {
            // Background priority runs the text selection after higher-priority dispatcher work
            // such as layout, so the new item's name is selected and ready to be typed over.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                NamePropertyItem?.PropertyValue.SelectAllText();
            }));
        }

        /// <summary>
        /// Called by the property grid when user selects/deselects a property entry in the grid.
        /// Used to update the property grid item, showing validation icon and message.
        /// </summary>
        /// <param name="selectedObject"></param>
        private IEnumerable<ValidationOutcome> UpdateValidations(object selectedObject)
        {
            // Returns null when there is no record or no selection. It returns an empty list when
            // the selected object is not found in the record tree or has no property entries.
            // Otherwise it returns one outcome per property entry.
            var validationRecord = GetValidationRecord();

            if (validationRecord == null || selectedObject == null)
                return null;

            var selectedObjectValidationRecord = FindValidations(validationRecord, selectedObject);

            if (selectedObjectValidationRecord == null || selectedObjectValidationRecord.Properties == null)
                return new List<ValidationOutcome>();

            return selectedObjectValidationRecord.Properties.Select(x =>
                new ValidationOutcome(TranslateValidationType(x.Value.ValidationType), x.Key, x.Value.Message));
        }

        /// <summary>
        /// Clears the record first, so any selection other than a matching Function or Service ends
        /// with useSolutionValidation set to true. Example: a selected Service whose Id equals
        /// updatedID gets service.Validate(), and the solution record is then ignored.
        /// </summary>
        private void RefreshCurrentValidationRecord(string updatedID)
        {
            currentValidationRecord = null;
            if (itemPropertyGrid.SelectedObject is UIItem selectedUIItem && selectedUIItem.Id == updatedID)
            {
                if (selectedUIItem is Function function)
                {
                    currentValidationRecord = function.Validate();
                }
                else if (selectedUIItem is Service service)
                {
                    currentValidationRecord = service.Validate();
                }
            }
            useSolutionValidation = currentValidationRecord == null;
        }

        /// <summary>
        /// Depth-first search. The root matches when its item Id equals the selected UIItem's Id;
        /// otherwise each property value that is itself a complex record is searched in turn. The
        /// first match wins, and null means no match.
        /// </summary>
        private static ComplexValidationRecord FindValidations(ComplexValidationRecord currentRecord, object selectedObject)
        {
            if (selectedObject is UIItem && (selectedObject as UIItem).Id == currentRecord.Item.Id)
                return currentRecord;

            foreach (var record in currentRecord.Properties)
            {
                if (record.Value is ComplexValidationRecord)
                {
                    var result = FindValidations(record.Value as ComplexValidationRecord, selectedObject);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the three validation types one to one onto grid classes; any other value throws.
        /// </summary>
        private static Lanmeno.Wpf.PropertyGrid.ValidationClass TranslateValidationType(Lanmeno.Beltaro.Interfaces.Plugin.Validation.ValidationType type)
        {
            switch (type)
            {
                case Lanmeno.Beltaro.Interfaces.Plugin.Validation.ValidationType.Information:
                    return Lanmeno.Wpf.PropertyGrid.ValidationClass.Information;
                case Lanmeno.Beltaro.Interfaces.Plugin.Validation.ValidationType.Warning:
                    return Lanmeno.Wpf.PropertyGrid.ValidationClass.Warning;
                case Lanmeno.Beltaro.Interfaces.Plugin.Validation.ValidationType.Error:
                    return Lanmeno.Wpf.PropertyGrid.ValidationClass.Error;
            }
            throw new Exception("Unknown validation type");
        }

        /// <summary>
        /// The grid is disabled, and the overlay border becomes visible to carry the stop-debug
        /// menu.
        /// </summary>
        private void Controller_DebugModeEntered(object sender, EventArgs e)
        {
            itemPropertyGrid.IsEnabled = false;
            DisableBorder.Visibility = Visibility.Visible;
        }

        private void Controller_DebugModeExited(object sender, EventArgs e)
        {
            itemPropertyGrid.IsEnabled = true;
            DisableBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The Name handler is detached from the old selection before it is replaced and attached
        /// to the new one afterwards, so only one Name entry reports exceptions at a time.
        /// </summary>
        private void SetCurrentObject(UIItem currentObject)
        {
            if (itemPropertyGrid.SelectedObject != null)
            {
                NamePropertyItem.PropertyValue.PropertyValueException -= ItemPropertyGrid_PropertyValueExceptionChanged;
            }

            switch (currentObject)
            {
                // These item kinds and null leave the grid empty; the cases are checked before
                // Function and Service.
                case null:
                case ExecutionPath _:
                case Setting _:
                case Event _:
                case ServiceFunction _:
                    itemPropertyGrid.SelectedObject = null;
                    break;
                case Function function:
                    SetCurrentFunction(function);
                    break;
                case Service service:
                    SetCurrentService(service);
                    break;
                // Any other UIItem is shown directly, without a per-item validation record.
                default:
                    itemPropertyGrid.SelectedObject = currentObject;
                    break;
            }

            if (itemPropertyGrid.SelectedObject != null)
            {
                NamePropertyItem.PropertyValue.PropertyValueException += ItemPropertyGrid_PropertyValueExceptionChanged;
            }
        }

        private void SetCurrentFunction(Function function)
        {
            itemPropertyGrid.SelectedObject = function ?? throw new ArgumentNullException(nameof(function));
        }

        private void SetCurrentService(Service service)
        {
            itemPropertyGrid.SelectedObject = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// Only a left-button release opens the border's own context menu, placed on that border.
        /// </summary>
        private void DisableBorder_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            var target = sender as Border;
            var ctxMenu = target.ContextMenu;
            ctxMenu.PlacementTarget = target;
            ctxMenu.IsOpen = true;
        }

        private void StopDebug_OnClick(object sender, RoutedEventArgs e)
        {
            controller.ExitDebugMode();
        }

        private ComplexValidationRecord GetValidationRecord()
        {
            // Chooses between the two records according to the flag set in
            // RefreshCurrentValidationRecord.
            return useSolutionValidation ? solutionValidationRecord : currentValidationRecord;
        }

        private void ItemPropertyGrid_PropertyValueExceptionChanged(object sender, ValueExceptionEventArgs e)
        {
            // Only rename failures produce a dialog; other value exceptions are ignored here.
            if (e.Exception is SolutionRenameException renameException)
            {
                MessageBox.Show(renameException.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
