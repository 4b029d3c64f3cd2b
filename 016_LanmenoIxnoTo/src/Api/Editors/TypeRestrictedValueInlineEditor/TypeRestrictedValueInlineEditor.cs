/*
 * Inline property grid editor that shows a property's value as text and lets the user pick a
 * replacement from a popup list of values in scope. Opening the popup filters that list to
 * references whose compiled type is assignable to the property's compiled type. Closing the popup
 * writes the selected item back as an expression. The DataContext must be a PropertyItemValue
 * whose value is an IDesignerProperty, and the owning component supplies both the scoped data and
 * the UI controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors.TypeRestrictedValueInlineEditor
{
    public partial class TypeRestrictedValueInlineEditor : UserControl
    {
        public TypeRestrictedValueInlineEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Throws rather than returning null, so every member that reads it fails at once when the
        /// DataContext is of another type.
        /// </summary>
        private PropertyItemValue PropertyItemValue =>
            (this.DataContext as PropertyItemValue)
            ?? throw new Exception($"DataContext must be of type {nameof(PropertyItemValue)}.");

        private IDesignerProperty DesignerProperty =>
            (PropertyItemValue?.Value as IDesignerProperty)
            ?? throw new Exception($"Property value must be of type {nameof(IDesignerProperty)}");

        private ScopedData ScopedData
        {
            get
            {
                // Only functions and services supply scoped data here; any other component type
                // throws.
                switch (PropertyItemValue.ParentProperty.Component)
                {
                    case Model.Function function:
                        return function.DomainItem.GetDataInScope();
                    case Model.Service service:
                        return service.DomainItem.GetDataInScope();
                    default:
                        throw new Exception($"Unhandled component type: [{PropertyItemValue.ParentProperty.Component.GetType().Name}]");
                }
            }
        }

        private UIController Controller
        {
            get
            {
                // Components that are not a UIItem have no controller here and throw.
                return PropertyItemValue.ParentProperty.Component
                    is Model.UIItem uiItem ? uiItem.Controller
                    : throw new Exception($"Cannot retrieve controller from type [{PropertyItemValue.ParentProperty.Component.GetType().Name}].");
            }
        }

        private void Editor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                RefreshDisplayedValue();

                // Keeps the displayed text in step with later changes to the property item.
                PropertyItemValue.PropertyChanged += (_, _) =>
                {
                    RefreshDisplayedValue();
                };
            }
        }

        private void PopupToggle_Click(object sender, RoutedEventArgs e)
        {
            // Sizes the popup to the editor's current rendered width.
            ValueContainerPopup.Width = ActualWidth;
            ValueContainerPopup.IsOpen = true;
        }

        private void ValueContainerPopup_Opened(object sender, EventArgs e)
        {
            // The toggle state follows the popup: set here when it opens and cleared in the Closed
            // handler.
            PopupToggle.IsChecked = true;

            ITypeReference designerPropertyType = DesignerProperty.TypeReference;
            // Only a compiled type reference can give the underlying type that the assignability
            // filter compares against.
            if (!designerPropertyType.IsCompiled)
            {
                throw new Exception("Property type reference must be a compiled type.");
            }
            var targetType = designerPropertyType.GetUnderlyingType();

            // Lists only references whose type is compiled and assignable to the property's type.
            ValueOptionControl.ShowValues(Controller, ScopedData, false, r => r.Type.IsCompiled && r.Type.GetUnderlyingType().IsAssignableTo(targetType));
            // Passes the current value, as literal text, so the list can focus the matching item.
            ValueOptionControl.FocusControl(PropertyItemValue.StringValue.ToLiteral());
        }

        private void ValueContainerPopup_Closed(object sender, EventArgs e)
        {
            PopupToggle.IsChecked = false;

            string value = ValueOptionControl.SelectedItem?.ToString();
            // Closing without a selection leaves the property value unchanged.
            if (value is not null)
            {
                // Stored in expression form; RefreshDisplayedValue shows it again through
                // ToLiteral.
                PropertyItemValue.StringValue = value.ToExpression();
            }
        }

        private void RefreshDisplayedValue()
        {
            // The text box and the toggle's tooltip both show the same literal text.
            PopupToggleOnText.ToolTip = ValueTextBox.Text = PropertyItemValue.StringValue.ToLiteral();
        }
    }
}
