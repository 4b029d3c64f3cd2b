/*
 * Presents one validation record as a bindable row: an icon chosen by severity, a readable path,
 * the message, and commands to copy the message or select the offending item through the main view
 * controller. The navigation command is built lazily from the current record and then cached.
 * RefreshValidationRecord swaps the record and clears that cache, so the next read rebuilds the
 * command against the new record. Path and ItemHash are computed once, at construction. The nested
 * Comparer orders rows by severity, then path, then message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Validation;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.ValidationControl.ViewModel
{
    internal class ValidationViewModel : INotifyPropertyChanged
    {
        private readonly MainViewController controller;

        public ValidationViewModel(MainViewController controller, IEnumerable<string> path, SimpleValidationRecord simpleValidationRecord)
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));

            SimpleValidationRecord = simpleValidationRecord;
            gotoValidationCommand = null;

            CopyCommand = new DelegateCommand(Copy);
            Path = GetDisplayPathForValidationRecord(path);
            // GetUniquePath of the initial record becomes the row key; a later refresh does not
            // change it.
            ItemHash = SimpleValidationRecord.GetUniquePath();
        }

        private ICommand gotoValidationCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public ControlTemplate Icon => GetIcon(controller, SimpleValidationRecord);

        public string Path { get; }

        public string Description => SimpleValidationRecord.Message;

        public SimpleValidationRecord SimpleValidationRecord { get; private set; }

        public string ItemHash { get; }

        /// <summary>
        /// Gets reference to command that displays validation item in designer workspace.
        /// </summary>
        public ICommand GotoValidationCommand
        {
            get
            {
                // Built on first read, so the command captures whichever record is current at that
                // moment.
                if (gotoValidationCommand == null)
                {
                    gotoValidationCommand = CreateCommand(controller, SimpleValidationRecord);
                }

                return gotoValidationCommand;
            }
            private set
            {
                // Only a real change raises PropertyChanged, so a refresh notifies bindings once;
                // they then re-read the getter, which recreates the command.
                if (gotoValidationCommand == value) return;
                gotoValidationCommand = value;
                OnPropertyChanged(nameof(GotoValidationCommand));
            }
        }

        public ICommand CopyCommand { get; private set; }

        public void RefreshValidationRecord(SimpleValidationRecord validationRecord)
        {
            SimpleValidationRecord = validationRecord;
            // Clearing through the setter drops the command bound to the old record, and notifies
            // bindings when one had been built.
            GotoValidationCommand = null;
        }

        private string GetDisplayPathForValidationRecord(IEnumerable<string> path)
        {
            // Drops segments that are validation collection type identifiers and joins the rest;
            // for example, segments A, B, C, where B is such an identifier, give "A > C".
            var filteredPath = from x in path
                               where !NamedItemUtilities.IsValidationCollectionTypeIdentifier(x)
                               select x;

            return string.Join(" > ", filteredPath);
        }

        private void Copy()
        {
            ClipboardHelpers.SetText(Description);
        }

        private static DelegateCommand CreateCommand(MainViewController controller, SimpleValidationRecord simpleValidation)
        {
            return new DelegateCommand
            (
                () => controller.SelectItem(simpleValidation),
                () => simpleValidation.Item != null
            );
        }

        private static ControlTemplate GetIcon(MainViewController controller, SimpleValidationRecord simpleValidationRecord)
        {
            switch (simpleValidationRecord.ValidationType)
            {
                case ValidationType.Error:
                    return controller.GetImage(AppIcon.IcoValidationError16);

                case ValidationType.Warning:
                    return controller.GetImage(AppIcon.IcoWarning16);

                // Only Error and Warning have icons; any other type throws when Icon is read.
                default:
                    throw new NotImplementedException($"Invalid validation type [{simpleValidationRecord.ValidationType}] specified.");
            }
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public class Comparer : IComparer<ValidationViewModel>
        {
            public int Compare(ValidationViewModel left, ValidationViewModel right)
            {
                // Severity decides first, by enum order. Equal severities fall back to
                // culture-aware string comparison of Path, then Description; for example, two
                // errors on the same path sort by message.
                if (left.SimpleValidationRecord.ValidationType != right.SimpleValidationRecord.ValidationType)
                    return left.SimpleValidationRecord.ValidationType.CompareTo(right.SimpleValidationRecord.ValidationType);

                if (left.Path != right.Path)
                    return left.Path.CompareTo(right.Path);

                return left.Description.CompareTo(right.Description);
            }
        }
    }
}
