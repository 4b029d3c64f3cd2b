/*
 * A WPF editor that lets the user pick one value from a popup list and writes it into a text box
 * as an expression. Clicking the button opens the popup at this control's width. Opening fills the
 * list from scoped data and focuses the current text; closing copies any chosen string back. Each
 * text change then works out the expression's type and stores it on the DataContext's DataType
 * property through reflection.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Lanmeno.IxnoTo.API.Controls.ValueOptionControl;
using Lanmeno.IxnoTo.API.Editors.Common;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Editors
{
    /// <summary>
    /// Interaction logic for SingleResourceSelector.xaml
    /// </summary>
    public partial class SingleResourceSelector : UserControl
    {
        /// <summary>
        /// Set only by the public constructor; while null, ScopedData falls back to the model's own
        /// scoped data.
        /// </summary>
        private readonly ScopedData scopedData;
        UIController uiController;

        public SingleResourceSelector(FunctionDesigner designer, UIController controller)
            : this()
        {
            uiController = controller;
            // Because of the "as" cast, a context that is not a DesignerContext gives null here
            // and the call throws.
            scopedData = (designer.Context as DesignerContext).GetScopedData();
            // This is the only place the handler is attached, and it runs after
            // InitializeComponent, so SelectedValue already exists.
            SelectedValue.TextChanged += UpdateOnTextChanged;
        }

        private SingleResourceSelector()
        {
            InitializeComponent();
        }

        private void UpdateOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            SetDataContextDataType();
        }

        ResourceSelectorBase ContextModel
        {
            get
            {
                var contextModel = DataContext as ResourceSelectorBase;
                // Reading this before the DataContext holds a ResourceSelectorBase throws.
                if (contextModel == null) { throw new Exception("DataContext must be set to a valid ResourceSelectorBase model."); }
                return contextModel;
            }
        }

        /// <summary>
        /// When scopedData is null this reads ContextModel, so it throws unless the DataContext is
        /// a ResourceSelectorBase.
        /// </summary>
        private ScopedData ScopedData { get { return scopedData ?? ContextModel.ScopedData; } }

        private void displayValuesButton_Click(object sender, RoutedEventArgs e)
        {
            valueContainerPopup.Width = this.ActualWidth;
            valueContainerPopup.IsOpen = true;
        }

        private void valueContainerPopup_Opened(object sender, EventArgs e)
        {
            if (ScopedData == null) { throw new NullReferenceException("ScopedData cannot be null."); }

            // With the selection cleared first, closing the popup without picking leaves the text
            // as it was.
            valueOptionControl.SelectedItem = null;

            // If currently an expression, strip off the expression indicator.
            valueOptionControl.ShowValues(uiController, ScopedData,false);
            valueOptionControl.FocusControl((SelectedValue.Text.IsExpression()) ? SelectedValue.Text.RemoveExpression() : SelectedValue.Text);
            popupToggle.IsChecked = true;
        }

        private void valueContainerPopup_Closed(object sender, EventArgs e)
        {
            object selectedItem = valueOptionControl.SelectedItem;
            if (selectedItem != null)
            {
                // Non-string items are ignored.
                string newVal = selectedItem as string;
                if (newVal != null)
                {
                    UpdateValueFromInstance(newVal);
                }
            }

            popupToggle.IsChecked = false;
        }

        /// <summary>
        /// Sets the value of the textbox control from the specified instance.
        /// </summary>
        /// <param name="newVal">The value to set the text box to.</param>
        private void UpdateValueFromInstance(string newVal)
        {            
            // Setting Text raises TextChanged, so the DataType is recomputed for the new
            // expression.
            SelectedValue.SetValue(TextBox.TextProperty, newVal.ToExpression());
        }

        // Updates the datatype based on the new expression value.
        private void SetDataContextDataType()
        {
            // If we don't have a data type property to set or it wasn't found, no need to proceed.
            if (ScopedData != null && DataContext != null)
            {
                // Looked up by name, so any DataContext type with a public DataType property is
                // updated; any other type returns without changes.
                PropertyInfo dataTypeInfo = DataContext.GetType().GetProperty("DataType");
                if (dataTypeInfo == null) { return; }

                ITypeReference newDataType = ExpressionParser.GetExpressionType(SelectedValue.Text, ScopedData);
                dataTypeInfo.SetValue(DataContext, newDataType);
            }
        }
    }
}
