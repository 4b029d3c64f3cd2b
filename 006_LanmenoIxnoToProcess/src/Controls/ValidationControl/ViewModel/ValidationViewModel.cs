/*
 * Wraps one validation record for display in a list. It exposes an icon chosen by the record's
 * type, a display path with colon-bearing fragments removed, the record's text, and a lazily built
 * command that asks the controller to select the record's item. The nested comparer orders entries
 * by validation type, then display path, then description. RefreshValidationRecord swaps in a new
 * record and clears the cached command, so the next read builds a command bound to the new record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain.Validation;
using Lanmeno.Beltaro.Plugin.UI.Helpers;

namespace Lanmeno.IxnoTo.Process.Controls.ValidationControl.ViewModel
{
	internal class ValidationViewModel : INotifyPropertyChanged
	{
		#region constructors

		/// <summary>
		/// Throws on a null controller. Path and ItemHash are computed here from the constructor
		/// arguments and are not recomputed later, not even when the record is refreshed.
		/// </summary>
		public ValidationViewModel(MainViewController controller, string path, SimpleValidationRecord simpleValidationRecord)
		{
			this.controller = controller ?? throw new ArgumentNullException(nameof(controller));

			this.SimpleValidationRecord = simpleValidationRecord;
			this.gotoValidationCommand = null;

			this.Path = GetDisplayPathForValidationRecord(path);
			this.ItemHash = this.SimpleValidationRecord.GetUniquePath();
		}

		#endregion

		#region comparer

		public class Comparer : IComparer<ValidationViewModel>
		{
			public int Compare(ValidationViewModel left, ValidationViewModel right)
			{
				//compare validation types
				if (left.SimpleValidationRecord.ValidationType != right.SimpleValidationRecord.ValidationType)
					return left.SimpleValidationRecord.ValidationType.CompareTo(right.SimpleValidationRecord.ValidationType);

				//compare paths
				if (left.Path != right.Path)
					return left.Path.CompareTo(right.Path);

				// When type and path are equal, entries are ordered by the record's text.
				return left.Description.CompareTo(right.Description);
			}
		}
		#endregion

		#region mirror properties

		public ControlTemplate Icon => GetIcon(this.controller, this.SimpleValidationRecord);

		public string Path { get; }

		public string Description => this.SimpleValidationRecord.ToString();

		public SimpleValidationRecord SimpleValidationRecord { get; private set; }

		public string ItemHash { get; }

		#endregion


		#region command properties

		public ICommand GotoValidationCommand
		{
			get 
			{ 
				// The command is built on first read and then cached. A null left by
				// RefreshValidationRecord makes the next read build a command for the current
				// record.
				if(this.gotoValidationCommand == null)
				{
					this.gotoValidationCommand = CreateCommand(this.controller, this.SimpleValidationRecord);
				}
				return this.gotoValidationCommand;
			}
			private set
			{
				// Equal values are skipped, so clearing an already-null command raises no change
				// notification.
				if (this.gotoValidationCommand == value) 
					return;

				this.gotoValidationCommand = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region methods

		public void RefreshValidationRecord(SimpleValidationRecord validationRecord)
		{
			this.SimpleValidationRecord = validationRecord;
			this.GotoValidationCommand = null;
		}

		private string GetDisplayPathForValidationRecord(string path)
		{
			// Example: "Root>Type:Node>Child" splits into three fragments; the middle one holds a
			// colon and is dropped, giving "Root > Child". Fragments are not trimmed.
			IEnumerable<string> fragments = path.Split('>').Where(x => !x.Contains(":"));

			return string.Join(" > ", fragments);
		}

		private static Plugin.UI.Helpers.DelegateCommand CreateCommand(MainViewController controller, SimpleValidationRecord simpleValidation)
        {
			// Both lambdas capture this record, so the command stays bound to it until the cached
			// instance is cleared. It can run only while the record has an item.
			return new Plugin.UI.Helpers.DelegateCommand(() => controller.SelectItem(simpleValidation), () => simpleValidation.Item != null);
		}

		private static ControlTemplate GetIcon(MainViewController controller, SimpleValidationRecord simpleValidationRecord)
		{
			switch (simpleValidationRecord.ValidationType)
			{
				case ValidationType.Error:
					return controller.GetImage(AppIcon.Error);
				case ValidationType.Warning:
					return controller.GetImage(AppIcon.Warning);
				case ValidationType.Message:
					return controller.GetImage(AppIcon.Info);
				default:
					// Icon calls this on every read, so any other validation type makes each Icon
					// read throw.
					throw new NotImplementedException($"Invalid validation type [{simpleValidationRecord.ValidationType}] specified.");
			}
		}

		#endregion



		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region private fields

		private readonly MainViewController controller;
		private ICommand gotoValidationCommand;
		#endregion
	}
}
