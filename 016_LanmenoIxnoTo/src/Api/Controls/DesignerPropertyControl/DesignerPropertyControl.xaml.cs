/*
 * Edits one property item's value through a single text box. Setting PropertyItemValue, either
 * directly or through the dependency property, hands the value to the view model that serves as
 * DataContext and rebuilds the text box binding. Compiled DateTime and DateTimeOffset properties
 * use a multi-binding with a user-culture converter, and every other property binds StringValue
 * two-way. Enter commits the text, Shift+Enter inserts a line break, Ctrl+0 sets the value to null
 * and commits it, and a paste briefly allows line breaks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Desinger.API.Converters;
using Lanmeno.IxnoTo.Api.Converters;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Controls.DesignerPropertyControl
{
    /// <summary>
    /// Interaction logic for DesignerPropertyControl.xaml
    /// </summary>
    public partial class DesignerPropertyControl : UserControl
    {
        /// <summary>
        /// The change callback runs the CLR setter, so values that arrive through a binding also
        /// reach the view model and trigger a rebind. The SetValue call inside the setter stores an
        /// equal value, so WPF does not run the callback again.
        /// </summary>
        private static readonly DependencyProperty propertyItemValueProperty = DependencyProperty.Register(nameof(PropertyItemValue), typeof(PropertyItemValue), typeof(DesignerPropertyControl), new FrameworkPropertyMetadata(null, (obj, e) => (obj as DesignerPropertyControl).PropertyItemValue = (PropertyItemValue)e.NewValue));
        private readonly ControlViewModel viewModel;

        /// <summary>
        /// Designer Property Control
        /// </summary>
        public DesignerPropertyControl()
        {
            InitializeComponent();
            // Binding paths such as "PropertyItemValue.StringValue" resolve against this view
            // model, not against the control itself.
            DataContext = viewModel = new ControlViewModel();
        }

        /// <summary>
        /// Gets or sets ProperytItemValue dependency property
        /// </summary>
        public PropertyItemValue PropertyItemValue 
        { 
            get { return (PropertyItemValue)GetValue(propertyItemValueProperty); }
            // SetValue runs first so that TryCreateStringConverterBinding reads the new value
            // through the getter.
            set { SetValue(propertyItemValueProperty, value); viewModel.PropertyItemValue = value; SetUpValueBinding(); }
        }

        #region Set up value binding
        /// <summary>
        /// Set binding
        /// </summary>
        private void SetUpValueBinding()
        {
            BindingBase binding;
            if (!TryCreateStringConverterBinding(out binding))
            {
                // The path comes out as "PropertyItemValue.StringValue", because nameof yields
                // only the last member name.
                binding = new Binding(nameof(PropertyItemValue) + "." + nameof(viewModel.PropertyItemValue.StringValue)) { Mode = BindingMode.TwoWay };
            }

            // The new binding replaces any earlier one on Text.
            valueTextBox.SetBinding(TextBox.TextProperty, binding);
        }
        #endregion

        #region Disable new line in single line values
        /// <summary>
        /// UserControl loaded event
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataObject.AddPastingHandler(valueTextBox, PastingHandler);
        }

        /// <summary>
        /// TextBox pasting event
        /// </summary>
        /// <param name="sender">The object where the event handler is attached</param>
        /// <param name="e">The data for the event</param>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Allowing returns just before the pasted text is inserted lets a multi-line paste
            // through. The TextChanged that follows the paste sets it back to false.
            valueTextBox.AcceptsReturn = true;
        }

        /// <summary>
        /// TextBox value changed event
        /// </summary>
        /// <param name="sender">The object where the event handler is attached</param>
        /// <param name="e">The data for the event</param>
        private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            valueTextBox.AcceptsReturn = false;
        }

        /// <summary>
        /// TextBox key pressed event
        /// </summary>
        /// <param name="sender">The object where the event handler is attached</param>
        /// <param name="e">The data for the event</param>
        private void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This reads the live keyboard state rather than e.Key. D0 is the zero on the main key
            // row, not the numeric keypad.
            if (Keyboard.IsKeyDown(Key.D0))
            {
                if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    SetDesignerPropertyValue(null);
                    e.Handled = true;
                    return;
                }
            }

            if (Keyboard.IsKeyDown(Key.Enter))
            {
                // The current selection is replaced with a line break at the caret. For example,
                // with "abcd", the caret at 2 and nothing selected, the text becomes "ab" +
                // NewLine + "cd" and the caret moves to 2 plus the length of NewLine. Returning
                // here keeps the plain Enter branch below from committing.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var caretIndex = valueTextBox.SelectionStart;
                    valueTextBox.Text = valueTextBox.Text.Remove(caretIndex, valueTextBox.SelectionLength);
                    valueTextBox.Text = valueTextBox.Text.Insert(caretIndex, Environment.NewLine);
                    valueTextBox.CaretIndex = caretIndex + Environment.NewLine.Length;
                    e.Handled = true;
                    return;
                }
            }

            // A TextBox pushes Text to its source on LostFocus by default, so Enter forces the
            // update.
            if (Keyboard.IsKeyDown(Key.Enter))
            {
                ApplyTextBoxValue();
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Sets the designer property value
        /// </summary>
        private void SetDesignerPropertyValue(string newValue)
        {
            // Setting the text and then pushing it writes the cleared value through whichever
            // binding is active.
            valueTextBox.SetValue(TextBox.TextProperty, newValue);
            ApplyTextBoxValue();
        }

        private void ApplyTextBoxValue()
        {
            // GetBindingExpressionBase covers both the plain Binding and the MultiBinding that
            // SetUpValueBinding may install.
            var binding = BindingOperations.GetBindingExpressionBase(valueTextBox, TextBox.TextProperty);
            binding.UpdateSource();
        }

        /// <summary>
        /// TextBox get keyboard focus event
        /// </summary>
        /// <param name="sender">The object where the event handler is attached</param>
        /// <param name="e">The data for the event</param>
        private void ValueTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// This returns false when the value is not an IDesignerProperty, has no compiled type
        /// reference, or is not a date type.
        /// </summary>
        private bool TryCreateStringConverterBinding(out BindingBase binding)
        {
            binding = null;
            var designerProperty = (PropertyItemValue?.Value as IDesignerProperty);
            if (designerProperty?.TypeReference == null ||
                !designerProperty.TypeReference.IsCompiled)
            {
                return false;
            }

            var underlyingType = designerProperty.TypeReference.GetUnderlyingType();

            IMultiValueConverter converter;

            if (underlyingType == typeof(DateTime) || underlyingType == typeof(DateTime?))
                converter = new DateTimeUserCultureConverter();
            else if (underlyingType == typeof(DateTimeOffset) || underlyingType == typeof(DateTimeOffset?))
                converter = new DateTimeOffsetUserCultureConverter();
            else return false;

            // Both Value and StringValue are given to the converter. In two-way mode its
            // back-conversion results are written to those two paths in the order they are listed.
            var multiBinding = new MultiBinding
            {
                Bindings =
                {
                    new Binding($"{nameof(PropertyItemValue)}.{nameof(PropertyItemValue.Value)}") { Mode = BindingMode.TwoWay },
                    new Binding($"{nameof(PropertyItemValue)}.{nameof(PropertyItemValue.StringValue)}") { Mode = BindingMode.TwoWay }
                },
                Mode = BindingMode.TwoWay,
                Converter = converter
            };

            binding = multiBinding;

            return true;
        }
    }
}
