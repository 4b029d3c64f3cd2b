/*
 * Edits one property value inside a property grid through a text editor, a drop-down popup of
 * values and extra editor entries, and a launch-editor button. The property context comes from the
 * DataContext as a PropertyItemValue, and ContextProperty, Controller and PropertyResources are
 * all derived from it on every access. Opening the popup fills valueOptionControl. Closing it
 * writes a chosen string as an expression, or passes any other chosen item to
 * UpdateValueFromOptionalItems, which opens the matching editor and stores its result. On Loaded
 * and on every later value change, the optional items and the launch button's icon and visibility
 * are refreshed. The two events let a host add items or handle a selection before the built-in
 * handling runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Lanmeno.IxnoTo.API.Analytics;
using Lanmeno.IxnoTo.API.Controls.StringEditor;
using Lanmeno.IxnoTo.API.Converters;
using Lanmeno.IxnoTo.API.Editors.CustomTextEditor;
using Lanmeno.IxnoTo.API.Editors.ExpressionEditor;
using Lanmeno.IxnoTo.API.Extensions;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.API.Editors.InstanceValueInlineEditor
{
    public partial class InstanceValueInlineEditor : UserControl
    {
        /// <summary>
        /// Replaced by ConfigureStringEditor after every popup close and launch, so only the
        /// current instance sits in containerStackPanel.
        /// </summary>
        private StringEditor stringEditor;
        /// <summary>
        /// Read again from the DataContext on each access, and null while there is no DataContext.
        /// </summary>
        protected PropertyItemValue PropertyItemValue => GetPropertyValue();
        protected Property ContextProperty => PropertyItemValue?.Value as Property;
        /// <summary>
        /// The scope depends on the owning component: a Function passes false to GetDataInScope, a
        /// Service uses the default, and any other component gives null.
        /// </summary>
        protected ScopedData PropertyResources
        {
            get
            {
                if (PropertyItemValue.ParentProperty.Component is Function function)
                {
                    return function.DomainItem.GetDataInScope(false);
                }
                if (PropertyItemValue.ParentProperty.Component is Service service)
                {
                    return service.DomainItem.GetDataInScope();
                }
                return null;
            }
        }


        /// <summary>
        /// Wraps a bool so the option list shows True or False through ToString. On popup close it
        /// does not take the plain-string path, which would store the text as an expression.
        /// </summary>
        private class BooleanEditorEntry
        {
            public override string ToString()
            {
                return Value.ToString();
            }

            public BooleanEditorEntry(bool value)
            {
                Value = value;
            }

            public bool Value { get; private set; }
        }

        /// <summary>
        /// Only UIItem components carry a controller, and any other component type throws with its
        /// type name.
        /// </summary>
        private UIController Controller
        {
            get
            {
                if(PropertyItemValue.ParentProperty.Component is UIItem uiItem)
                {
                    return uiItem.Controller;
                }
                throw new Exception($"Cannot retrieve controller from type [{PropertyItemValue.ParentProperty.Component.GetType().Name}].");
            }
        }

        public delegate void OnOptionalItemsAdd(Controls.ValueOptionControl.ValueOptionControl valueOptionControl);
        public event OnOptionalItemsAdd OptionalItemsAdd;

        /// <summary>
        /// A handler sets handled to true to skip all of the built-in dispatch in
        /// UpdateValueFromOptionalItems.
        /// </summary>
        public delegate void OnOptionalItemsSelected(object selectedItem, ref bool handled);
        public event OnOptionalItemsSelected OptionalItemsSelected;

        /// <summary>
        /// For Constant usage with a known type, items are added in this order: the boolean pair or
        /// the text editor, then the list or fields editor if there is no custom Editor, then the
        /// expression editor. A custom editor entry follows whenever Editor is set, whatever the
        /// usage. This runs on every popup open and on every Configure.
        /// </summary>
        public virtual void AddOptionalItems()
        {
            if (ContextProperty.ValueUsage == ValueUseOption.Constant)
            {
                if (ContextProperty.TypeReference != null)
                {
                    if (ContextProperty.TypeReference.IsCompiledType<bool>(true))
                    {
                        valueOptionControl.AddOptionalItem(new BooleanEditorEntry(false), typeof(bool).GetImageTemplate(Controller.ComponentManager), Controller);
                        valueOptionControl.AddOptionalItem(new BooleanEditorEntry(true), typeof(bool).GetImageTemplate(Controller.ComponentManager), Controller);
                    }
                    else if (ContextProperty.TypeReference.IsCompiledType<string>(false))
                    {
                        valueOptionControl.AddOptionalItem(new TextEditorEntry(), IconManager.GetIcon(AppIcon.Editor), Controller);
                    }

                    // The list and fields editors are offered only when no custom editor is
                    // declared, and an enumerable type takes precedence over a complex one.
                    if (ContextProperty.Editor == null)
                    {
                        if (ContextProperty.TypeReference.IsEnumerable)
                        {
                            var resource = IconManager.GetIcon(AppIcon.AddEnterpriseItem);
                            valueOptionControl.AddOptionalItem(new InstanceSetCollectionEditor.InstanceSetCollectionEditor(), resource, Controller);
                        }
                        else if (ContextProperty.TypeReference.IsEditableComplexType())
                        {
                            valueOptionControl.AddOptionalItem(new InstanceSetFieldsEditor.InstanceSetFieldsEditor(), IconManager.GetIcon(AppIcon.AddSubInstanceItem), Controller);
                        }
                    }
                }

                valueOptionControl.AddOptionalItem(new ExpressionEditorEntry(Controller), IconManager.GetIcon(AppIcon.Constant), Controller);
            }

            if (ContextProperty.Editor != null)
            {
                var propertyEditorEntry = new PropertyEditorEntry(ContextProperty.Editor);
                // The icon is loaded from the editor type's own assembly, and the default icon is
                // used when loading yields null.
                var optionalItemResource = Helpers.ImageHelpers.LoadXamlImageFromResource(propertyEditorEntry.PropertyEditor.IconResourcePath, propertyEditorEntry.PropertyEditorType.Assembly);
                valueOptionControl.AddOptionalItem(propertyEditorEntry, optionalItemResource ?? IconManager.GetIcon(AppIcon.Default), Controller);
            }

            // The icon lookup reads the custom editor entry added just above, so it has to come
            // after the items are added.
            var launchEditorResource = Helpers.LaunchEditorHelpers.GetLaunchEditorIcon(ContextProperty, valueOptionControl.GetPropertyEditorEntry());
            this.ConfigureLaunchEditorContent(launchEditorResource);
            this.OptionalItemsAdd?.Invoke(valueOptionControl);
        }

        /// <summary>
        /// Each branch that opens a dialog logs the opening with the given action and writes back
        /// only when the dialog returns true. An item of any type not handled below throws.
        /// </summary>
        public virtual void UpdateValueFromOptionalItems(object selectedItem, EditorOpenedAction action)
        {
            if (OptionalItemsSelected != null)
            {
                bool handled = false;
                OptionalItemsSelected.Invoke(selectedItem, ref handled);
                if (handled == true)
                {
                    return;
                }
            }

            // A custom entry is acted on only when its type equals the property's current Editor;
            // an entry of another editor type matches no later branch and reaches the exception.
            if (selectedItem is PropertyEditorEntry propertyEditorEntry &&
                propertyEditorEntry.PropertyEditorType == ContextProperty.Editor)
            {
                DesignerAnalyticsEditors.EditorOpened(DesignerAnalyticsClient.Log, propertyEditorEntry.PropertyEditorType, action);
                // The custom editor works on the component by property name, so nothing is
                // assigned here.
                PropertyEditorHelpers.EditValue(propertyEditorEntry.PropertyEditor, PropertyItemValue.ParentProperty.Component as UIItem, ContextProperty.Name);
            }
            else if (selectedItem is ExpressionEditorEntry expressionEditorEntry)
            {
                DesignerAnalyticsEditors.EditorOpened<ExpressionEditorEntry>(DesignerAnalyticsClient.Log, action);
                CSharpExpression result;
                if (expressionEditorEntry.Execute(ContextProperty.Value, PropertyResources, out result, ContextProperty))
                {
                    // An emptied expression is not stored as an empty expression; the value is
                    // reset to the type's conversion of an empty string, or to null without a type.
                    if (!result.IsEmpty)
                    {
                        ContextProperty.Value = result;
                    }
                    else
                    {
                        ContextProperty.Value = ContextProperty.TypeReference?.ConvertValueToType(ContextProperty.Name, string.Empty, false);
                    }
                }
            }
            else if (selectedItem is InstanceSetFieldsEditor.InstanceSetFieldsEditor fieldsEditor)
            {
                // The fields editor opens only for types that are not compiled, or that are
                // compiled complex types; otherwise the selection does nothing.
                if (!ContextProperty.TypeReference.IsCompiled || ContextProperty.TypeReference.IsComplexCompiledType())
                {
                    DesignerAnalyticsEditors.EditorOpened<InstanceSetFieldsEditor.InstanceSetFieldsEditor>(DesignerAnalyticsClient.Log, action);

                    if (fieldsEditor.Execute(ContextProperty.TypeReference, ContextProperty.Value, PropertyResources, ContextProperty.Name, Controller))
                    {
                        ContextProperty.Value = fieldsEditor.Value;
                    }
                }
            }
            else if (selectedItem is InstanceSetCollectionEditor.InstanceSetCollectionEditor isce)
            {
                DesignerAnalyticsEditors.EditorOpened<InstanceSetCollectionEditor.InstanceSetCollectionEditor>(DesignerAnalyticsClient.Log, action);
                // The enumerable check comes first, so a non-enumerable type never opens the
                // collection dialog.
                if (ContextProperty.TypeReference.IsEnumerable && isce.Execute(ContextProperty.TypeReference, ContextProperty.Value, PropertyResources, ContextProperty.Name, Controller))
                {
                    ContextProperty.Value = isce.Value;
                }
            }
            else if (selectedItem is BooleanEditorEntry booleanEditorEntry)
            {
                // Stored as the text True or False through StringValue, not as an expression.
                PropertyItemValue.StringValue = booleanEditorEntry.Value.ToString();
            }
            else if (selectedItem is TextEditorEntry textEditorEntry)
            {
                DesignerAnalyticsEditors.EditorOpened<TextEditorEntry>(DesignerAnalyticsClient.Log, action);
                // A null value starts the text editor empty.
                string text = ContextProperty.Value == null ? string.Empty : ContextProperty.Value.ToString();
                if (textEditorEntry.Execute(text, out string val))
                {
                    PropertyItemValue.StringValue = val;
                }
            }
            else
            {
                throw new Exception("Unknown optional item specified.");
            }
        }

        /// <summary>
        /// No string editor is built in design mode.
        /// </summary>
        public InstanceValueInlineEditor()
        {
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ConfigureStringEditor();
            }

            Loaded += InstanceValueInlineEditor_Loaded;
        }

        private void displayValuesButton_Click(object sender, RoutedEventArgs e)
        {
            valueContainerPopup.MinWidth = this.ActualWidth;
            valueContainerPopup.IsOpen = true;
        }

        /// <summary>
        /// Clearing the bindings detaches the old editor from the value before the container is
        /// emptied. Clear also runs when no editor exists yet.
        /// </summary>
        private void RemoveExistingStringEditor()
        {
            if (stringEditor != null)
            {
                BindingOperations.ClearAllBindings(stringEditor.Editor);
            }
            containerStackPanel.Children.Clear();
        }

        private void ConfigureStringEditor()
        {
            RemoveExistingStringEditor();
            
            // Only these four date types get converters based on the user's culture from this
            // control.
            stringEditor = new StringEditor(new Dictionary<Type, IMultiValueConverter>
            {
                { typeof(DateTime),  new DateTimeUserCultureConverter() },
                { typeof(DateTime?), new DateTimeUserCultureConverter() },
                { typeof(DateTimeOffset),  new DateTimeOffsetUserCultureConverter() },
                { typeof(DateTimeOffset?), new DateTimeOffsetUserCultureConverter() }
            });

            containerStackPanel.Children.Add(stringEditor.Editor);
            Grid.SetColumn(stringEditor.Editor, 0);
        }

        /// <summary>
        /// The selection is cleared first, so closing without choosing writes nothing.
        /// </summary>
        private void valueContainerPopup_Opened(object sender, EventArgs e)
        {
            popupToggle.IsChecked = true;

            valueOptionControl.SelectedItem = null;

            // The close binding is set before values are shown, so the option control can close
            // the popup through its close property.
            ConfigurePopupOpenBinding(true);
            valueOptionControl.ShowValues(Controller, PropertyResources, ContextProperty.ValueUsage == ValueUseOption.Constant, ContextProperty);
            AddOptionalItems();
            // Expression markers are stripped so focusing matches the plain text.
            valueOptionControl.FocusControl(stringEditor.Editor.Text.IsExpression() ? stringEditor.Editor.Text.RemoveExpression() : stringEditor.Editor.Text);
        }

        private void valueContainerPopup_Closed(object sender, EventArgs e)
        {
            popupToggle.IsChecked = false;
            ConfigurePopupOpenBinding(false);

            object selectedItem = valueOptionControl.SelectedItem;
            if (selectedItem != null)
            {
                // A plain value picked from the list is stored as an expression through
                // ToExpression.
                if (selectedItem is string value)
                {
                    PropertyItemValue.StringValue = value.ToExpression();
                }
                else
                {
                    UpdateValueFromOptionalItems(selectedItem, EditorOpenedAction.Dropdown);
                }
            }

            // The string editor is rebuilt on every close, whether or not anything was chosen.
            ConfigureStringEditor(); 
        }

        private void ConfigurePopupOpenBinding(bool addBinding)
        {
            // The existing binding is always cleared first, so repeated opens never stack bindings
            // and a close leaves none.
            BindingOperations.ClearBinding(valueOptionControl, Controls.ValueOptionControl.ValueOptionControl.closeControlProperty);

            if (!addBinding)
            {
                return;
            }

            Binding binding = new Binding(Popup.IsOpenProperty.Name);
            binding.ElementName = valueContainerPopup.Name;
            // OneWayToSource with an inverting converter means that when the option control sets
            // its close property to true, IsOpen becomes false and the popup closes.
            binding.Mode = BindingMode.OneWayToSource;
            binding.Converter = new InverseBooleanConverter();

            valueOptionControl.SetBinding(Controls.ValueOptionControl.ValueOptionControl.closeControlProperty, binding);
        }

        private void handleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While the popup is open, wheel events are marked handled so they stop here.
            if (valueContainerPopup.IsOpen)
            {
                e.Handled = true;
            }
        }

        private PropertyItemValue GetPropertyValue()
        {
            // A null DataContext gives null, while a DataContext of any other type throws.
            if (this.DataContext == null)
            {
                return null;
            }
            PropertyItemValue propertyValue = this.DataContext as PropertyItemValue;
            if (propertyValue == null)
            {
                throw new Exception("DataContext must be of type PropertyValue.");
            }
            return propertyValue;
        }

        /**************
         * LAUNCH EDITOR
         **************/

        private void InstanceValueInlineEditor_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // After this, each ValueChanged runs Configure again.
            this.ContextProperty.ValueChanged += ValueChanged;
            this.Configure();
        }

        private void ValueChanged(object sender, EventArgs eventArgs)
        {
            this.Configure();
        }

        private void Configure()
        {
            // AddOptionalItems runs first because the visibility check reads the custom editor
            // entry it adds.
            this.AddOptionalItems();
            this.ConfigureLaunchEditorVisibility();
        }

        private void ConfigureLaunchEditorVisibility()
        {
            var editorType = this.ContextProperty.GetPreferredEditorType();
            // && binds tighter than ||, so the button shows for any preferred type other than None
            // or Custom, or whenever a custom editor entry exists.
            if (editorType != LaunchEditorType.None && editorType != LaunchEditorType.Custom ||
                valueOptionControl.GetPropertyEditorEntry() != null)
            {
                this.launchEditorButton.Visibility = Visibility.Visible;
            } else
            {
                this.launchEditorButton.Visibility = Visibility.Collapsed;
            }
        }

        private void ConfigureLaunchEditorContent(ControlTemplate editorIcon)
        {
            // With no icon the text label is shown and the image template is cleared.
            // SetCurrentValue changes the value without replacing a binding on that property.
            if(editorIcon == null)
            {
                this.launchEditorLabel.Visibility = Visibility.Visible;
                this.launchEditorImage.Visibility = Visibility.Collapsed;
                this.launchEditorImage.SetCurrentValue(Controls.ImageInverterControl.ImageInverterControl.ImageTemplateProperty, null);
            } else
            {
                this.launchEditorLabel.Visibility = Visibility.Collapsed;
                this.launchEditorImage.Visibility = Visibility.Visible;
                this.launchEditorImage.SetCurrentValue(Controls.ImageInverterControl.ImageInverterControl.ImageTemplateProperty, editorIcon);
            }
        }

        /// <summary>
        /// Each built-in type goes through the same path as a popup selection with a fresh editor,
        /// logged as Button. Custom acts only when a custom entry exists, and None does nothing.
        /// </summary>
        private void LaunchEditor_OnClick(object sender, RoutedEventArgs e)
        {
            var editorType = this.ContextProperty.GetPreferredEditorType();
            switch (editorType)
            {
                case LaunchEditorType.None:
                    break;
                case LaunchEditorType.Expression:
                    this.UpdateValueFromOptionalItems(new ExpressionEditorEntry(this.Controller), EditorOpenedAction.Button);
                    break;
                case LaunchEditorType.Text:
                    this.UpdateValueFromOptionalItems(new TextEditorEntry(), EditorOpenedAction.Button);
                    break;
                case LaunchEditorType.List:
                    this.UpdateValueFromOptionalItems(new InstanceSetCollectionEditor.InstanceSetCollectionEditor(), EditorOpenedAction.Button);
                    break;
                case LaunchEditorType.Fields:
                    this.UpdateValueFromOptionalItems(new InstanceSetFieldsEditor.InstanceSetFieldsEditor(), EditorOpenedAction.Button);
                    break;
                case LaunchEditorType.Custom:
                    PropertyEditorEntry propertyEditorEntry = valueOptionControl.GetPropertyEditorEntry();
                    if (propertyEditorEntry != null)
                    {
                        this.UpdateValueFromOptionalItems(propertyEditorEntry, EditorOpenedAction.Button);
                    }
                    break;
            }

            // The string editor is rebuilt after every click, including when nothing was opened.
            ConfigureStringEditor(); 
        }
    }
}
