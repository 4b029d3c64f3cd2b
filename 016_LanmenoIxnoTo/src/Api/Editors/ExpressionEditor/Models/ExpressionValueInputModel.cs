/*
 * Holds one row of test input in the tester: the reference name fixed at construction, an editable
 * string value that raises PropertyChanged only when it changes, and whether the reference's type
 * allows null.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Models
{
	public class ExpressionValueInputModel : INotifyPropertyChanged
	{
		/// <summary>
		/// A null reference throws ArgumentNullException. The initial value is written to the field
		/// directly, so construction raises no change event.
		/// </summary>
		public ExpressionValueInputModel(IReference reference, string value)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			Name = reference.FullName;
			this.value = value;
			ValueIsNullable = reference.Type.AllowNullValue();
		}

		public string Name { get; }

		private string value;
		public string Value
		{
			get => value;

			set
			{
				if (this.value != value)
				{
					this.value = value;
					OnPropertyChanged();
				}
			}
		}

		public bool ValueIsNullable { get; }

		#region INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
