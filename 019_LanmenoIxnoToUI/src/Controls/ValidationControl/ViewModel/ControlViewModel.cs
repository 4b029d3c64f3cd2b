using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Lanmeno.IxnoTo.Api.Validation;

namespace Lanmeno.IxnoTo.UI.Controls.ValidationControl.ViewModel
{
    /// <summary>
    /// Keeps Validations in step with the latest solution validation, kept in comparer order, and
    /// empties it when the solution closes.
    /// </summary>
    internal class ControlViewModel
    {
        private readonly MainViewController controller;

        public ControlViewModel(MainViewController controller)
        {
            this.controller = controller;
            Validations = new ObservableCollection<ValidationViewModel>();
            // Both handlers may run off the UI thread; every change to the collection goes through
            // UpdateGUI, which marshals it to the dispatcher.
            controller.UIController.ValidationComplete += ValidateSolution;
            controller.UIController.SolutionClosed += UIController_SolutionClosed;
        }

        public ObservableCollection<ValidationViewModel> Validations { get; private set; }

        /// <summary>
        /// The solution is being closed so remove any validations.
        /// </summary>
        private void UIController_SolutionClosed(string name, string path)
        {
            ClearGUI();
        }

        private void ClearGUI()
        {
            // Clearing is an update with an empty list, so RemoveOldItems removes every entry and
            // AddNewItems adds nothing.
            UpdateGUI(new List<ValidationViewModel>());
        }

        private void UpdateGUI(IList<ValidationViewModel> items)
        {
            // During shutdown there may be no application left to dispatch to, so the update is
            // dropped.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Removal must come first: AddNewItems uses the sorted position of each new item
                // as an index into Validations, which only lines up once stale entries are gone.
                RemoveOldItems(items);
                AddNewItems(items);
            });
        }

        private void AddNewItems(IList<ValidationViewModel> items)
        {
            // Items are matched by ItemHash. A new item that matches several current entries
            // appears once per match, which shifts the indexes that follow.
            var tuples = items.GroupJoin(
                Validations, // join items in this list
                newItem => newItem.ItemHash, // using the newItem's hash code
                currentItem => currentItem.ItemHash, // on the currentItem's hash code
                (newItem, currentItemsTemp) => new { newItem, currentItemsTemp }) // return them as a tuple
                    .SelectMany(
                        a => a.currentItemsTemp.DefaultIfEmpty(), // do a left outer join
                        (a, missingCurrentItem) => new { a.newItem, missingCurrentItem,
                            InCurrentList = missingCurrentItem != null}) // and tag which hashs exist in the current list
                .OrderBy(item => item.newItem, new ValidationViewModel.Comparer())
                .Select((item, index) => new { item, index });
            
            // Indexes follow the sorted new list. For example, with current [A, C] and new [A, B,
            // C], A at 0 is refreshed, B is inserted at 1, and C, now at 2, is refreshed.
            foreach (var newMatch in tuples)
            {
                // if it does exist in the current list, replace the validation record
                if (newMatch.item.InCurrentList)
                {
                    // this causes the UI to indicate the node/group's validation status changing
                    var currentItem = newMatch.item.missingCurrentItem;
                    currentItem.RefreshValidationRecord(newMatch.item.newItem.SimpleValidationRecord);
                    int oldIndex = Validations.IndexOf(currentItem);
                    if (oldIndex != newMatch.index)
                    {
                        Validations.Move(oldIndex, newMatch.index);
                    }
                }
                else
                {
                    // The insert moves the later entries down by one, so the next index in the
                    // sorted sequence still lines up.
                    Validations.Insert(newMatch.index, newMatch.item.newItem);
                }
            }
        }

        private void RemoveOldItems(IList<ValidationViewModel> items)
        {
            // Current entries whose ItemHash has no match in the new list are collected here.
            var tuples = Validations.GroupJoin(
                items, // join current items in this list
                currentItem => currentItem.ItemHash, // using the currentItem's hash code
                newItem => newItem.ItemHash, // on the newItem's hash code
                (currentItem, newItemsTemp) => new { currentItem, newItemsTemp }) // return them as a tuple
                    .SelectMany(
                        a => a.newItemsTemp.DefaultIfEmpty(), // do a left outer join
                        (a, missingNewItem) => new { a, missingNewItem }) // this is the current list with exception/missing items in the new list
                .Where(a => a.missingNewItem == null) // Filter out any items not in the new list
                .Select(a => a.a.currentItem) // Get the missing items
                .ToArray(); // Read to list of validations so that we can modify the collecton

            // The array is a snapshot, so removing from Validations while looping does not disturb
            // the enumeration.
            foreach (var missingCurrentItem in tuples)
            {
                // Remove the items not in the new lists
                Validations.Remove(missingCurrentItem);
            }
        }

        private void ValidateSolution(bool isValid, ComplexValidationRecord solutionValidationRecord)
        {
            if (!isValid)
            {
                IList<ValidationViewModel> items = new List<ValidationViewModel>();
                // The walk starts with an empty path; each nested record with a display name adds
                // one segment.
                GetValidations(solutionValidationRecord, Enumerable.Empty<string>(), ref items);

                UpdateGUI(items);
            }
            else
            {
                ClearGUI();
            }
        }

        private void GetValidations(ValidationRecord validation, IEnumerable<string> path, ref IList<ValidationViewModel> items)
        {
            // is it a simple validation type ?
            if (validation is SimpleValidationRecord)
            {
                SimpleValidationRecord simpleValidationRecord = validation as SimpleValidationRecord;

                // Empty path segments are filtered out; the resulting sequence is deferred, so it
                // is evaluated whenever the view model enumerates it.
                items.Add(new ValidationViewModel(controller, path.Where(m => m.Length > 0), simpleValidationRecord));
            }
            // if its not then it must be a complex validation type
            else if (validation is ComplexValidationRecord)
            {
                var p = (validation as ComplexValidationRecord).Properties;
                foreach (ValidationRecord validation2 in p.Values)
                {
                    var displayName = validation2.DisplayName;
                    // A null display name adds no segment, so the record sits at its parent's
                    // level.
                    var pathIfValid = displayName != null
                        ? path.Append(displayName)
                        : path;
                    GetValidations(validation2, pathIfValid, ref items);
                }
            }
        }
    }
}
