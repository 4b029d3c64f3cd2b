/*
 * Lets the user pick or type a runtime value through a text box, a popup of scoped values and
 * editor items, and a button that opens the editor suited to the value's type. Each DataContext
 * change detaches the previous subscriptions, caches the context's DataType and Value, found by
 * dependency-property name, and hooks their changes. Those changes, and PropertyChanged from a
 * ResourceSelectorBase, keep the launch button's visibility and icon and the text box's validation
 * state current. Opening the popup fills it with scoped values and optional editor entries.
 * Closing it, or clicking the launch button, turns the chosen item into new text. ScopedData and
 * Controller come from the designer constructor when it supplied them, otherwise from the
 * ResourceSelectorBase data context.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Controls.ImageInverterControl;
using Lanmeno.IxnoTo.Api.Controls.ValueOptionControl;
using Lanmeno.IxnoTo.Api.Editors.Common;
using Lanmeno.IxnoTo.Api.Editors.CustomTextEditor;
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor.Models;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor.Models;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Controls;

namespace Lanmeno.IxnoTo.Api.Controls
{
    /// <summary>
    /// Interaction logic for RuntimeValueSelector.xaml
    /// </summary>
    public partial class RuntimeValueSelector
    {
        /// <summary>
        /// Set only by the designer-context constructor; otherwise the getters fall back to the
        /// ResourceSelectorBase data context.
        /// </summary>
        private readonly ScopedData scopedData;
        /// <summary>
        /// Set only by the designer-context constructor; when it is null, Controller falls back to
        /// the data context model.
        /// </summary>
        private readonly UIController controller;
        private ITypeReference dataType;
        private object value;
        /// <summary>
        /// Each entry undoes one subscription made against the DataContext at the time it was
        /// attached. All entries run and are cleared on every DataContext change, so events from an
        /// old model no longer reach this control.
        /// </summary>
        private readonly List<Action> detachHandlers = new();

        public ScopedData ScopedData
        {
            // The setter ignores assignments. When the field is null, ContextModel is used, which
            // throws unless DataContext is a ResourceSelectorBase.
            get => scopedData ?? ContextModel.ScopedData;
            set { }
        }

        /// <summary>
        /// A ResourceSelectorBase context always wins. The cached dataType field is used only for
        /// other DataContext types that expose a DataType dependency property.
        /// </summary>
        ITypeReference DataType =>
            DataContext is ResourceSelectorBase context
                ? context.TypeProperty.TypeReference
                : dataType;

        object Value =>
            DataContext is ResourceSelectorBase context
                ? context.Value
                : value;

        UIController Controller =>
            controller ?? ContextModel.Controller;

        /// <summary>
        /// This throws instead of returning null, so any fallback through ContextModel fails loudly
        /// on a wrong or missing DataContext.
        /// </summary>
        ResourceSelectorBase ContextModel =>
            DataContext as ResourceSelectorBase ?? throw new System.Exception("DataContext must be set to a valid ResourceSelectorBase model.");

        public RuntimeValueSelector()
        {
            InitializeComponent();
            DataContextChanged += DataContextChangedHandler;
        }

        /// <summary>
        /// Made for the SDK's RuntimeValueSelector of a plugin designer: the data in scope comes
        /// from the designer context, which for the designer's functions and services is a domain
        /// context.
        /// </summary>
        public RuntimeValueSelector(IDesignerContext designerContext, UIController controller) : this()
        {
            // If the designer context is not a domain Context, scopedData stays null and
            // ScopedData falls back to the data context.
            scopedData = (designerContext as Lanmeno.Beltaro.Domain.Contexts.Context)?.GetScopedData();
            this.controller = controller;
        }

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closes the popup first so it never keeps showing options that belong to the previous
            // model.
            valueContainerPopup.IsOpen = false;

            foreach (var detach in detachHandlers)
                detach();
            detachHandlers.Clear();

            // With a null DataContext, the old handlers are gone and nothing is re-attached; the
            // launch button keeps its last visibility.
            if (DataContext == null)
                return;

            // Data type and value are cached before ConfigureLaunchEditorVisibility runs at the
            // end, because it reads them through DataType and Value.
            AddDataTypeEventHandler();

            AddValueEventHandler();

            AddResourceSelectorBaseEventHandler();

            AddIsValidEventHandler();

            AddValidationMessageEventHandler();

            ConfigureLaunchEditorVisibility();
        }

        private void AddValidationMessageEventHandler()
        {
            // FromName returns null when the context type has no such dependency property;
            // AttachValueChanged then does nothing.
            var validationMessageDependencyProperty = DependencyPropertyDescriptor
                .FromName("ValidationMessage", DataContext.GetType(), DataContext.GetType());
            AttachValueChanged(validationMessageDependencyProperty, (sender, args) =>
            {
                UpdateValidationMessage();
            });
        }

        private void AddIsValidEventHandler()
        {
            var isValidDependencyProperty = DependencyPropertyDescriptor
                .FromName("IsValid", DataContext.GetType(), DataContext.GetType());
            AttachValueChanged(isValidDependencyProperty, (sender, args) =>
            {
                // The property is read again at event time, and the value is cast as a bool.
                bool isValid = (bool)isValidDependencyProperty.GetValue(DataContext);
                valueTextBox.SetValue(ValidatorTextBox.IsValidProperty, isValid);

                // The message is refreshed only on turning invalid; on turning valid just the flag
                // changes.
                if (!isValid)
                {
                    UpdateValidationMessage();
                }
            });
        }

        private void UpdateValidationMessage()
        {
            // The descriptor is looked up on each call, so it matches the type of the current
            // DataContext.
            var validationMessageDependencyProperty = DependencyPropertyDescriptor
                .FromName("ValidationMessage", DataContext.GetType(), DataContext.GetType());
            string validationMessage = validationMessageDependencyProperty.GetValue(DataContext)?.ToString();
            valueTextBox.SetValue(ValidatorTextBox.ValidationMessageProperty, validationMessage);
        }

        private void AddDataTypeEventHandler()
        {
            var dataTypeDependencyProperty = DependencyPropertyDescriptor
                .FromName("DataType", DataContext.GetType(), DataContext.GetType());
            if (dataTypeDependencyProperty != null)
            {
                // Reads the type once now so the field is current before any change event fires.
                dataType = GetDataTypeFromDataContext();

                AttachValueChanged(dataTypeDependencyProperty, (s, a) =>
                {
                    dataType = GetDataTypeFromDataContext();
                    ConfigureLaunchEditorVisibility();
                });
            }
        }

        private void AddValueEventHandler()
        {
            var valueDependencyProperty = DependencyPropertyDescriptor
                .FromName("Value", DataContext.GetType(), DataContext.GetType());
            // If the context has no Value dependency property, value becomes null and no handler
            // is attached.
            value = valueDependencyProperty?.GetValue(DataContext);
            AttachValueChanged(valueDependencyProperty, (s, a) =>
            {
                // Resolves the descriptor again against whatever DataContext is current when the
                // change fires.
                var dependencyProperty = DependencyPropertyDescriptor
                .FromName("Value", DataContext.GetType(), DataContext.GetType());
                value = dependencyProperty.GetValue(DataContext);
                ConfigureLaunchEditorVisibility();
            });
        }

        private void AddResourceSelectorBaseEventHandler()
        {
            if (DataContext is ResourceSelectorBase controlModel)
            {
                PropertyChangedEventHandler handler = (s, a) =>
                {
                    // Only these two properties can change the preferred editor, so other
                    // notifications are ignored.
                    if (a.PropertyName is nameof(ResourceSelectorBase.TypeProperty) or nameof(ResourceSelectorBase.Value))
                    {
                        ConfigureLaunchEditorVisibility();
                    }
                };
                controlModel.PropertyChanged += handler;
                detachHandlers.Add(() => controlModel.PropertyChanged -= handler);
            }
        }

        private void AttachValueChanged(DependencyPropertyDescriptor descriptor, EventHandler handler)
        {
            if (descriptor == null)
                return;
            // The context is captured so the removal targets the same object that was subscribed,
            // even after DataContext has moved on.
            var context = DataContext;
            descriptor.AddValueChanged(context, handler);
            detachHandlers.Add(() => descriptor.RemoveValueChanged(context, handler));
        }

        private void ConfigureLaunchEditorVisibility()
        {
            // Because && binds tighter than ||, the button shows for any preferred editor other
            // than None and Custom, or whenever the option control has a property editor entry.
            // For example, None with no entry collapses it, and Custom with an entry shows it.
            var launchEditorType = LaunchEditorHelpers.GetPreferredEditorType(DataType, Value);

            if (launchEditorType != LaunchEditorType.None     &&
                launchEditorType != LaunchEditorType.Custom   ||
                valueOptionControl.GetPropertyEditorEntry() != null)
            {
                launchEditorButton.Visibility = Visibility.Visible;
                ConfigureLaunchEditorContent(LaunchEditorHelpers.GetLaunchEditorIcon(DataType, Value));
            }
            else
            {
                launchEditorButton.Visibility = Visibility.Collapsed;
            }
        }

        private void ConfigureLaunchEditorContent(ControlTemplate editorIcon)
        {
            launchEditorImage.SetValue(ImageInverterControl.ImageInverterControl.ImageTemplateProperty, editorIcon);
        }

        private void DisplayValuesButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the popup at least as wide as the control.
            valueContainerPopup.MinWidth = ActualWidth;
            valueContainerPopup.IsOpen = true;
        }

        private void ValueContainerPopup_Opened(object sender, System.EventArgs e)
        {
            // The popup needs scoped data to list values.
            if (ScopedData == null)
            {
                throw new System.NullReferenceException("ScopedData cannot be null.");
            }
            // Clears the previous selection so Closed acts only on a choice made during this
            // opening.
            valueOptionControl.SelectedItem = null;
            valueOptionControl.ShowValues(Controller, ScopedData, true);

            AddOptionalItems();

            // If the current text is an item reference, the matching scoped item gets focus;
            // otherwise the list gets focus with no item.
            var controlText = valueTextBox.Text.ToLiteral();
            if (controlText.IsItemReferenceExpression())
                valueOptionControl.FocusControl(controlText.NormalizeItemReferenceExpression());
            else
                valueOptionControl.FocusControl(null);

            // Keeps the toggle in step with the popup state.
            popupToggle.IsChecked = true;
        }

        private void ValueContainerPopup_Closed(object sender, System.EventArgs e)
        {
            // A string item is a scoped value name and becomes an expression. Any other item is an
            // editor entry, handled by UpdateValueFromOptionalItems, which may show a dialog
            // first.
            var optionItem = valueOptionControl.SelectedItem;
            if (optionItem != null)
            {
                if (optionItem is string instanceValue)
                {
                    UpdateValueFromInstance(instanceValue.ToExpression());
                }
                else
                {
                    UpdateValueFromOptionalItems(optionItem);
                }
            }

            popupToggle.IsChecked = false;
            valueTextBox.Focus();
        }

        private void UpdateValueFromInstance(string newVal)
        {
            valueTextBox.SetValue(TextBox.TextProperty, newVal);
        }

        private void LaunchEditor_OnClick(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);

            // Builds the same kind of entry the popup offers for each editor type. None and Custom
            // match no case, so the click does nothing.
            switch(LaunchEditorHelpers.GetPreferredEditorType(DataType, Value))
            {
                case LaunchEditorType.Expression:
                    UpdateValueFromOptionalItems(new ExpressionEditorEntry(Controller));
                    break;
                case LaunchEditorType.Text:
                    UpdateValueFromOptionalItems(new TextEditorEntry());
                    break;
                case LaunchEditorType.List:
                    UpdateValueFromOptionalItems(new InstanceSetCollectionEditor(parentWindow, true));
                    break;
                case LaunchEditorType.Fields:
                    UpdateValueFromOptionalItems(new InstanceSetFieldsEditor(parentWindow, true));
                    break;
            }
        }

        /// <summary>
        /// Cases are tried in order. A guarded case runs its editor, and its result is written only
        /// when Execute returns true. If Execute returns false or the guard fails, the bare cases
        /// further down match and the text stays as it was. Any unknown item type throws.
        /// </summary>
        private void UpdateValueFromOptionalItems(object selectedItem)
        {
            switch (selectedItem)
            {
                case SimpleTypeEditorEntry entry:
                    UpdateValueFromInstance(entry.ToString());
                    break;
                case TextEditorEntry textEditorEntry when textEditorEntry.Execute(valueTextBox.Text, out var newTextVal):
                    UpdateValueFromInstance(newTextVal);
                    break;
                // The editor path is the SetFieldsValueViewModel path when that is the context,
                // otherwise the custom type's name, otherwise empty.
                case InstanceSetFieldsEditor instanceSetFieldsEditor when (DataType.IsGenerated || DataType.IsComplexCompiledType())
                    && instanceSetFieldsEditor.Execute(DataType, valueTextBox.Text, ScopedData, DataContext is SetFieldsValueViewModel model ? model.Path : DataType is ICustomTypeReference ? DataType.Name : string.Empty, Controller):
                    UpdateValueFromInstance(instanceSetFieldsEditor.Value?.ToString());
                    break;
                // A SetCollectionValueViewModel supplies its own path; any other context uses
                // "Item".
                case InstanceSetCollectionEditor instanceSetCollectionEditor when DataType.IsList
                    && instanceSetCollectionEditor.Execute(DataType, valueTextBox.Text, ScopedData, DataContext is SetCollectionValueViewModel model ? model.Path : "Item", Controller):
                    UpdateValueFromInstance(instanceSetCollectionEditor.Value?.ToString());
                    break;
                case ExpressionEditorEntry expressionEditorEntry when expressionEditorEntry.Execute(valueTextBox.Text, ScopedData, out CSharpExpression newExpressionVal):
                    // An empty expression clears the text to an empty string rather than writing
                    // its string form.
                    UpdateValueFromInstance(newExpressionVal.IsEmpty ? string.Empty : newExpressionVal.ToString());
                    break;
                case TextEditorEntry:
                case InstanceSetFieldsEditor:
                case InstanceSetCollectionEditor:
                case ExpressionEditorEntry:
                    break;
                default:
                    throw new System.Exception("Unknown optional item specified.");
            }
        }

        private void AddOptionalItems()
        {
            // The expression editor entry is always added first. Further items depend on DataType
            // and are skipped when it is null.
            valueOptionControl.AddOptionalItem(new ExpressionEditorEntry(Controller), IconManager.GetIcon(AppIcon.Expression), Controller);

            if (DataType is not null)
            {
                if (DataType.IsCompiledType<bool>(allowNullable: true))
                {
                    valueOptionControl.AddOptionalItem(new SimpleTypeEditorEntry(true), typeof(bool).GetImageTemplate(Controller.PluginManager), Controller);
                    valueOptionControl.AddOptionalItem(new SimpleTypeEditorEntry(false), typeof(bool).GetImageTemplate(Controller.PluginManager), Controller);
                }
                else if (DataType.IsCompiledType<string>())
                {
                    valueOptionControl.AddOptionalItem(new TextEditorEntry(), IconManager.GetIcon(AppIcon.Notepad), Controller);
                }
                else if (DataType.IsSimpleEnum(out var enumType))
                {
                    // Enum names are added in descending order; for example, names A, B and C are
                    // added as C, B, A.
                    var enumValues = Enum.GetNames(enumType).OrderByDescending(n => n);
                    foreach (var val in enumValues)
                    {
                        valueOptionControl.AddOptionalItem(new SimpleTypeEditorEntry(val), typeof(object).GetImageTemplate(Controller.PluginManager), Controller);
                    }
                }

                var parentWindow = Window.GetWindow(this);

                // The list and complex-type editors are chosen separately from the simple-type
                // items above, so a type can get both kinds.
                if (DataType.IsList)
                {
                    valueOptionControl.AddOptionalItem(
                        new InstanceSetCollectionEditor(
                            parentWindow,
                            true),
                        IconManager.GetIcon(AppIcon.TreeList),
                        Controller);
                }
                else if (DataType.IsEditableComplexType())
                {
                    valueOptionControl.AddOptionalItem(
                        new InstanceSetFieldsEditor(
                            parentWindow,
                            true),
                        IconManager.GetIcon(AppIcon.Tree),
                        Controller);
                }
            }
        }

        private ITypeReference GetDataTypeFromDataContext()
        {
            var dataTypeDependencyProperty = DependencyPropertyDescriptor
                .FromName("DataType", DataContext.GetType(), DataContext.GetType());
            // Returns null when the property's value is not an ITypeReference. The caller only
            // invokes this once it has checked that the descriptor exists.
            return dataTypeDependencyProperty.GetValue(DataContext) as ITypeReference;
        }

        private void SelectedValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Down opens the popup by raising Click on the toggle. The keyboard state is
            // queried directly instead of e.Key, so held modifiers are seen.
            if (Keyboard.IsKeyDown(Key.Down))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    e.Handled = true;
                    popupToggle.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }

            // Ctrl+0 sets the text to null. The event is not marked handled here.
            if (Keyboard.IsKeyDown(Key.D0))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    UpdateValueFromInstance(null);
                }
            }
        }

        /// <summary>
        /// Selects all text on focus, so typing replaces the whole value.
        /// </summary>
        private void SelectedValue_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Captures the value's string form once. Closed or a click then writes that string as the
        /// new text; for example, true becomes "True".
        /// </summary>
        private class SimpleTypeEditorEntry(object value)
        {
            private readonly string stringValue = value.ToString();

            public override string ToString()
            {
                return stringValue;
            }
        }
    }
}
