using System;
using System.ComponentModel;
using System.Globalization;

namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// The value of a <see cref="PropertyItem"/>; the DataContext of the row's editor template.
    /// Writes go through the grid's transaction manager, and a write that throws is reported by
    /// <see cref="PropertyValueException"/> instead of reaching the binding.
    /// </summary>
    public class PropertyItemValue : INotifyPropertyChanged
    {
        internal PropertyItemValue(PropertyItem parentProperty)
        {
            ParentProperty = parentProperty;
        }

        /// <summary>
        /// The property this value belongs to.
        /// </summary>
        public PropertyItem ParentProperty { get; }

        /// <summary>
        /// The property's value on the selected object.
        /// </summary>
        public object Value
        {
            get => ParentProperty.Descriptor.GetValue(ParentProperty.Component);
            set => Write(() => value);
        }

        /// <summary>
        /// The value as text, converted by the property's converter in the invariant culture.
        /// </summary>
        public string StringValue
        {
            get => ParentProperty.Converter.ConvertToString(null, CultureInfo.InvariantCulture, Value);
            set => Write(() => ParentProperty.Converter.ConvertFromString(null, CultureInfo.InvariantCulture, value));
        }

        /// <summary>
        /// Raised when writing the value throws.
        /// </summary>
        public event EventHandler<ValueExceptionEventArgs> PropertyValueException;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Focuses the text box of this value's editor and selects its whole text.
        /// </summary>
        public void SelectAllText()
        {
            ParentProperty.Owner.SelectAllText(ParentProperty);
        }

        private void Write(Func<object> getNewValue)
        {
            var transactionManager = ParentProperty.Owner.TransactionManager;
            transactionManager?.StartTransaction(ParentProperty.DisplayName);
            try
            {
                ParentProperty.Descriptor.SetValue(ParentProperty.Component, getNewValue());
                transactionManager?.StopTransaction();
            }
            catch (Exception exception)
            {
                transactionManager?.RollbackTransaction();
                PropertyValueException?.Invoke(this, new ValueExceptionEventArgs(exception));
            }

            // Raised after a failed write too, so the editor shows the value that was kept.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StringValue)));
        }
    }
}
