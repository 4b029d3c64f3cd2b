/*
 * Keeps an observable list of validation rows in step with the UI controller's validation results.
 * A failed result's nested record tree is flattened into ValidationViewModel rows, each with its
 * '>'-joined property path. A passing result or a closed solution yields an empty list. Either way
 * the new list is diffed against the current one on the UI dispatcher: rows whose ItemHash is gone
 * are removed first, then matching rows are refreshed and moved and new ones inserted, in comparer
 * order.
 */
namespace Lanmeno.IxnoTo.Process.Controls.ValidationControl.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using Lanmeno.Beltaro.Domain.Validation;

    internal class ControlViewModel
    {
        /// <summary>
        /// Handed to every ValidationViewModel built from the records.
        /// </summary>
        private MainViewController controller;

        /// <summary>
        /// Starts with an empty list, which is filled only when a failed validation result arrives.
        /// </summary>
        public ControlViewModel(MainViewController controller)
        {
            this.controller = controller;
            this.Validations = new ObservableCollection<ValidationViewModel>();
            controller.UIController.ValidationComplete += this.ValidateSolution;
            controller.UIController.SolutionClosed += this.UIController_SolutionClosed;
        }

        public ObservableCollection<ValidationViewModel> Validations { get; private set; }

        private void UIController_SolutionClosed(string name, string path)
        {
            this.ClearGUI();
        }

        private void ClearGUI()
        {
            this.UpdateGUI(new List<ValidationViewModel>());
        }

        /// <summary>
        /// Does nothing when there is no current Application. Otherwise it queues the diff on the
        /// application's dispatcher without waiting, so the bound collection changes on that
        /// thread. Removal runs first so that only rows AddNewItems can match remain.
        /// </summary>
        private void UpdateGUI(IList<ValidationViewModel> items)
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                // Remove missing items
                this.RemoveOldItems(items);

                // Insert new items
                this.AddNewItems(items);
            }), new object[] { });
        }

        private void AddNewItems(IList<ValidationViewModel> items)
        {
            // Left-joins new items to current ones by ItemHash, sorts by
            // ValidationViewModel.Comparer and numbers the sorted rows; taken in order, each row
            // is placed at its index. Example: current [B], new sorted [A, B]: A is inserted at 0,
            // giving [A, B], then B is found at 1 and only refreshed.
            foreach(var item in items.GroupJoin(Validations,
                     newItem => newItem.ItemHash,
                     currentItem => currentItem.ItemHash,
                     (newItem, currentItemsTemp) => new { newItem, currentItemsTemp })
                     .SelectMany(a => a.currentItemsTemp.DefaultIfEmpty(), (a, missingCurrentItem) => new { a.newItem, missingCurrentItem, InCurrentList = (missingCurrentItem != null) })
                     .OrderBy(item => item.newItem, new ValidationViewModel.Comparer())
                     .Select((item, index) => new { item, index }))
            {
                if (item.item.InCurrentList)
                {
                    var currentItem = item.item.missingCurrentItem;
                    // A matched row keeps its instance and takes the new record instead of being
                    // replaced.
                    currentItem.RefreshValidationRecord(item.item.newItem.SimpleValidationRecord);
                    int oldIndex = this.Validations.IndexOf(currentItem);
                    if (oldIndex != item.index)
                    {
                        this.Validations.Move(oldIndex, item.index);
                    }
                }
                else
                {
                    this.Validations.Insert(item.index, item.item.newItem);
                }
            }
        }

        private void RemoveOldItems(IList<ValidationViewModel> items)
        {
            // ToArray collects the unmatched rows before removal, because removing from
            // Validations while the query still enumerates it would throw.
            foreach (var item in this.Validations
                                    .GroupJoin(items, currentItem => currentItem.ItemHash, newItem => newItem.ItemHash, (currentItem, newItemsTemp) => new { currentItem, newItemsTemp })
                                    .SelectMany(a => a.newItemsTemp.DefaultIfEmpty(), (a, missingNewItem) => new { a , missingNewItem })
                                    .Where(a => a.missingNewItem == null)
                                    .Select(a => a.a.currentItem)
                                    .ToArray())
            {
                this.Validations.Remove(item);
            }
        }

        private void ValidateSolution(bool isValid, ComplexValidationRecord solutionValidationRecord)
        {
            if (!isValid)
            {
                IList<ValidationViewModel> validationModel = new List<ValidationViewModel>();

                this.RecurseValidations(solutionValidationRecord, string.Empty, ref validationModel);

                this.UpdateGUI(validationModel);
            }
            else
            {
                this.ClearGUI();
            }
        }

        /// <summary>
        /// Only simple records become rows; complex records just extend the path, and other record
        /// types add nothing. Root key Step with child key Limit gives path 'Step&gt;Limit', while
        /// an empty key leaves the path unchanged.
        /// </summary>
        private void RecurseValidations(ValidationRecord validation, string path, ref IList<ValidationViewModel> items)
        {
            if (validation is SimpleValidationRecord)
            {
                SimpleValidationRecord simpleValidation = validation as SimpleValidationRecord;
                items.Add(new ValidationViewModel(this.controller, path, simpleValidation));
            }
            else if (validation is ComplexValidationRecord)
            {
                foreach (KeyValuePair<string, ValidationRecord> validationItem in (validation as ComplexValidationRecord).Properties)
                {
                    string newPath;

                    if (string.IsNullOrEmpty(path))
                    {
                        newPath = validationItem.Key;
                    }
                    else if (!string.IsNullOrEmpty(validationItem.Key))
                    {
                        newPath = path + ">" + validationItem.Key;
                    } 
                    else
                    {
                        newPath = path;
                    }

                    this.RecurseValidations(validationItem.Value, newPath, ref items);
                }
            }
        }
    }
}
