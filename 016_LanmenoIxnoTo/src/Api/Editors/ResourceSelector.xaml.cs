using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Lanmeno.IxnoTo.API.Controls.ValueOptionControl;
using Lanmeno.IxnoTo.API.Editors.Common;
using Lanmeno.IxnoTo.API.Editors.CustomTextEditor;
using Lanmeno.IxnoTo.API.Editors.ExpressionEditor;
using Lanmeno.IxnoTo.API.Editors.InstanceSetCollectionEditor;
using Lanmeno.IxnoTo.API.Editors.InstanceSetCollectionEditor.Models;
using Lanmeno.IxnoTo.API.Editors.InstanceSetFieldsEditor;
using Lanmeno.IxnoTo.API.Editors.InstanceSetFieldsEditor.Models;
using Lanmeno.IxnoTo.API.Extensions;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.IxnoTo.Resources;

namespace Lanmeno.IxnoTo.API.Editors
{
    /// <summary>
    /// This ResourceSelector enables users to either type in a pre-selected value or
    /// browse the list of all in-scope resources (using the ValueOptionControl and UIController).
    /// </summary>
    public partial class ResourceSelector : UserControl
    {
        //Used to represent simple values (booleans and Enum names) as strings so the ValueOptionCollection will display their proper values
        public class SimpleTypeEditorEntry
        {
            private string stringValue;

            public SimpleTypeEditorEntry(object value)
            {
                // value must not be null, because ToString is called on it. The text is captured
                // once, at construction.
                stringValue = value.ToString();
            }

            public override string ToString()
            {
                return stringValue;
            }
        }

        // Scoped Data and Controller are usually set via constructor argument, but if not set via constructor,
        // it uses the values from DataContext
        private ScopedData scopedData;
        private UIController controller;

        // In many cases, data type and value can be retrieved from a DataContext, but sometimes explicit values are needed
        private ITypeReference dataType;
        private object value;

        // Handlers attached to the current DataContext, kept so they can be detached when it changes.
        private EventHandler dataTypeChangedHandler;
        private EventHandler valueChangedHandler;
        private PropertyChangedEventHandler resourceSelectorBaseChangedHandler;

        public ResourceSelector(FunctionDesigner designer, UIController controller) : this()
        {
            // Requires the designer to be a ComponentDesigner whose Context is a DesignerContext.
            // Otherwise the cast throws, or the null result throws.
            this.scopedData = (((ComponentDesigner)designer).Context as DesignerContext).GetScopedData();
            this.controller = controller;
        }

        public ResourceSelector()
        {
            InitializeComponent();
            DataContextChanged += DataContextChangedHandler;
        }

        /// <summary>
        /// Returns the overriding ScopedData or, if not set, the DataContext's ScopedData.
        /// </summary>
        public ScopedData ScopedData
        {
            get { return scopedData ?? ContextModel.ScopedData; }
            set { }
        }

        /// <summary>
        /// Returns the DataContext's DataType or, if the DataContext is not a ResourceSelectorBase, the overriding DataType.
        /// </summary>
        private ITypeReference DataType
        {
            get
            {
                // For a ResourceSelectorBase the model is always the source, and the dataType
                // field is ignored.
                if (DataContext is ResourceSelectorBase)
                    return ContextModel.DataType.TypeReference;
                return dataType;
            }
        }

        /// <summary>
        /// Returns the DataContext's Value or, if the DataContext is not a ResourceSelectorBase, the overriding Value.
        /// </summary>
        private object Value
        {
            get
            {
                if (DataContext is ResourceSelectorBase)
                    return ContextModel.Value;
                return value;
            }
        }

        /// <summary>
        /// Returns the overriding Controller or, if not set, the DataContext's Controller.
        /// </summary>
        private UIController Controller
        {
            get
            {
                return controller ?? ContextModel.Controller;
            }
        }

        /// <summary>
        /// If possible, casts the DataContext to a ResourceSelectorBase and returns it.
        /// </summary>
        private ResourceSelectorBase ContextModel
        {
            get
            {
                var context = DataContext as ResourceSelectorBase;
                // ScopedData and Controller reach this only when their override fields are null.
                // DataType and Value reach it only after the type check, so they never throw here.
                if (context == null)
                    throw new Exception("DataContext must be set to a valid ResourceSelectorBase model.");
                return context;
            }
        }

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Close any open popup first, so its options, built for the previous model, are never
            // shown against the new DataContext. This happens even when the new DataContext is
            // null.
            valueContainerPopup.IsOpen = false;

            RemoveEventHandlers(e.OldValue);

            if (DataContext == null)
                return;

            AddDataTypeEventHandler();
            AddValueEventHandler();
            AddResourceSelectorBaseEventHandler();

            ConfigureLaunchEditorVisibility();
        }

        /// <summary>
        /// Detaches the handlers added to the previous DataContext.
        /// </summary>
        private void RemoveEventHandlers(object oldContext)
        {
            if (oldContext != null)
            {
                if (dataTypeChangedHandler != null)
                    DependencyPropertyDescriptor.FromName("DataType", oldContext.GetType(), oldContext.GetType())?.RemoveValueChanged(oldContext, dataTypeChangedHandler);
                if (valueChangedHandler != null)
                    DependencyPropertyDescriptor.FromName("Value", oldContext.GetType(), oldContext.GetType())?.RemoveValueChanged(oldContext, valueChangedHandler);
                if (resourceSelectorBaseChangedHandler != null && oldContext is ResourceSelectorBase oldModel)
                    oldModel.PropertyChanged -= resourceSelectorBaseChangedHandler;
            }
            dataTypeChangedHandler = null;
            valueChangedHandler = null;
            resourceSelectorBaseChangedHandler = null;
        }

        /// <summary>
        /// If the DataContext has a valid DataType property, add an EventHandler to trigger updates to the launch editor when it changes.
        /// </summary>
        private void AddDataTypeEventHandler()
        {
            // FromName returns null when the DataContext type has no DataType dependency property,
            // so plain models get no handler here.
            var descriptor = DependencyPropertyDescriptor.FromName("DataType", DataContext.GetType(), DataContext.GetType());
            if (descriptor != null)
                descriptor.AddValueChanged(DataContext, dataTypeChangedHandler = (s, a) =>
                {
                    // The descriptor is looked up again from the DataContext at the time of the
                    // change, and its value is stored in the dataType field. That field is what
                    // DataType returns for models that are not a ResourceSelectorBase.
                    var dataTypeDescriptor = DependencyPropertyDescriptor.FromName("DataType", DataContext.GetType(), DataContext.GetType());
                    dataType = dataTypeDescriptor.GetValue(DataContext) as ITypeReference;
                    ConfigureLaunchEditorVisibility();
                });
        }

        /// <summary>
        /// If the DataContext has a valid Value property, add an EventHandler to trigger updates to the launch editor when it changes.
        /// </summary>
        private void AddValueEventHandler()
        {
            // Same rule as for DataType. No handler is added unless the DataContext type has a
            // Value dependency property.
            var descriptor = DependencyPropertyDescriptor.FromName("Value", DataContext.GetType(), DataContext.GetType());
            if (descriptor != null)
                descriptor.AddValueChanged(DataContext, valueChangedHandler = (s, a) =>
                {
                    var valueDescriptor = DependencyPropertyDescriptor.FromName("Value", DataContext.GetType(), DataContext.GetType());
                    // Stored in the value field, which Value returns for models that are not a
                    // ResourceSelectorBase.
                    value = valueDescriptor.GetValue(DataContext);
                    ConfigureLaunchEditorVisibility();
                });
        }

        /// <summary>
        /// If the DataContext is a ResourceSelectorBase, add an EventHandler to trigger updates to the launch editor when either of its properties change.
        /// </summary>
        private void AddResourceSelectorBaseEventHandler()
        {
            if (DataContext is ResourceSelectorBase)
                (DataContext as ResourceSelectorBase).PropertyChanged += resourceSelectorBaseChangedHandler = (s, a) =>
                {
                    if (a.PropertyName == "DataType" || a.PropertyName == "Value")
                        ConfigureLaunchEditorVisibility();
                };
        }

        /// <summary>
        /// If the launch editor is relevant for the specified DataType and Value, include it as an option and update its look & feel as needed.
        /// </summary>
        private void ConfigureLaunchEditorVisibility()
        {
            var editorType = LaunchEditorHelpers.GetPreferredEditorType(DataType, Value);
            // && binds tighter than ||. The button shows when the preferred editor is a built-in
            // one (neither None nor Custom), or when the option control already holds a property
            // editor entry.
            if (editorType != LaunchEditorType.None && editorType != LaunchEditorType.Custom ||
                valueOptionControl.GetPropertyEditorEntry() != null)
            {
                launchEditorButton.Visibility = Visibility.Visible;
                ConfigureLaunchEditorContent(LaunchEditorHelpers.GetLaunchEditorIcon(DataType, Value));
            }
            else
                launchEditorButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// If icon is specified, swap label for image.
        /// </summary>
        /// <param name="editorIcon">If specified, show an image instead of the label.</param>
        private void ConfigureLaunchEditorContent(ControlTemplate editorIcon)
        {
            if (editorIcon == null)
            {
                launchEditorLabel.Visibility = Visibility.Visible;
                launchEditorImage.Visibility = Visibility.Collapsed;
                launchEditorImage.Template = null;
                return;
            }

            launchEditorLabel.Visibility = Visibility.Collapsed;
            launchEditorImage.Visibility = Visibility.Visible;
            launchEditorImage.Template = editorIcon;
        }

        /// <summary>
        /// Shows resource selection popup.
        /// </summary>
        private void displayValuesButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup is made at least as wide as the whole control, including both buttons.
            valueContainerPopup.MinWidth = this.ActualWidth;
            valueContainerPopup.IsOpen = true;
        }

        /// <summary>
        /// Populates defined variables into the Popup. Then shows it, selects it, and focuses the search. 
        /// </summary>
        private void valueContainerPopup_Opened(object sender, EventArgs e)
        {
            if (ScopedData == null)
                throw new NullReferenceException("ScopedData cannot be null.");

            // Show all defined values in scope, with additional editor items specific to the DataType.
            valueOptionControl.SelectedItem = null;
            // Scoped values are loaded before the type-specific editor entries are added by
            // AddOptionalItems.
            valueOptionControl.ShowValues(Controller, ScopedData, true);
            AddOptionalItems();

            // Set the contents of the value containing popup and make it focused. Finally, select the search textbox.
            valueOptionControl.FocusControl(selectedValue.Text.IsExpression() ? selectedValue.Text.RemoveExpression() : selectedValue.Text);
            popupToggle.IsChecked = true;
        }

        /// <summary>
        /// When Popup is closed do not keep the toggle open, update text value from last value selected, and set back the overall focus on the resource selector.
        /// </summary>
        private void valueContainerPopup_Closed(object sender, EventArgs e)
        {
            // A string item is a resource name and is wrapped as an expression. Any other item is
            // an editor entry that must be run to produce the text.
            var selectedItem = valueOptionControl.SelectedItem;
            if (selectedItem != null)
            {
                if (selectedItem is string selection)
                    UpdateValueFromInstance(selection.ToExpression());
                else
                    UpdateValueFromOptionalItems(selectedItem);
            }

            popupToggle.IsChecked = false;
            // Focus returns to the text box after every close, whether or not a value was chosen.
            selectedValue.Focus();
        }


        /// <summary>
        /// Updates the value of the selected resource. This control will show a value of <see langword="null"/>
        /// if input is set to <see langword="null"/>.
        /// </summary>
        /// <param name="newVal">The <see langword="string"/> value to report for the resource.</param>
        private void UpdateValueFromInstance(string newVal)
        {
            // Writing TextProperty pushes through the TwoWay binding at once, because
            // UpdateSourceTrigger is PropertyChanged. A null value clears the box.
            selectedValue.SetValue(TextBox.TextProperty, newVal);
        }

        /// <summary>
        /// Useful for opening more specialised editors. After editing the value, assigns it to the selectedValue Textbox.
        /// Different editors will open depending on the DataType that has been set, and the current Value.
        /// If no editor is explicitly available (e.g. for primitive DataTypes), nothing will happen.
        /// </summary>
        private void LaunchEditor_OnClick(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            switch (LaunchEditorHelpers.GetPreferredEditorType(DataType, Value))
            {
                case LaunchEditorType.Expression:    // Open the Expression Editor & Assign the returned value.
                    UpdateValueFromOptionalItems(new ExpressionEditorEntry(Controller));
                    break;
                case LaunchEditorType.Text:    // Open the Text Editor & Assign the returned value.
                    UpdateValueFromOptionalItems(new TextEditorEntry());
                    break;
                case LaunchEditorType.List:    // Open the List Editor & update the value control.
                    // A new editor instance is created on each click, so no state carries over
                    // between edits.
                    UpdateValueFromOptionalItems(new InstanceSetCollectionEditor.InstanceSetCollectionEditor(window, true));
                    break;
                case LaunchEditorType.Fields:    // Open the Fields Editor & update the value control.
                    UpdateValueFromOptionalItems(new InstanceSetFieldsEditor.InstanceSetFieldsEditor(window, true));
                    break;
                // Custom editors only run when their entry is clicked in the popup.
                default: // No case for LaunchEditorType.Custom. If a custom editor entry is provided in the value optional items, it will be triggered when directly clicked.
                    break;
            }
        }

        /// <summary>
        /// If the selected item is not a string, override the textbox text value with the one from the optional items launch editors.
        /// </summary>
        private void UpdateValueFromOptionalItems(object selectedItem)
        {
            if (selectedItem is SimpleTypeEditorEntry simpleEntry)
                UpdateValueFromInstance(simpleEntry.ToString());
            else if (selectedItem is TextEditorEntry textEntry)
            {
                if (textEntry.Execute(selectedValue.Text, out var value))
                    UpdateValueFromInstance(value);
            }
            else if (selectedItem is InstanceSetFieldsEditor.InstanceSetFieldsEditor fieldsEditor)
            {
                var fieldsModel = DataContext as SetFieldsValueViewModel;
                // For any other type this branch does nothing, and the text stays unchanged.
                if (DataType.IsGenerated || DataType.IsComplexCompiledType())
                {
                    if (fieldsEditor.Execute(DataType, selectedValue.Text, ScopedData,
                        // The default path for this type of function is its name. Though it does not require the actual working path.
                        path: fieldsModel != null ? fieldsModel.Path : (DataType is CustomTypeReference ? DataType.Name : string.Empty),
                        Controller))
                    {
                        // The text is updated only when Execute reports success. A null result
                        // writes null.
                        UpdateValueFromInstance(fieldsEditor.Value?.ToString());
                    }
                }
            }
            else if (selectedItem is InstanceSetCollectionEditor.InstanceSetCollectionEditor collectionEditor)
            {
                var collectionModel = DataContext as SetCollectionValueViewModel;
                if (DataType.IsList)
                {
                    // Without a SetCollectionValueViewModel, the path falls back to "Item".
                    if (collectionEditor.Execute(DataType, selectedValue.Text, ScopedData, path: collectionModel != null ? collectionModel.Path : "Item", Controller))
                        UpdateValueFromInstance(collectionEditor.Value?.ToString());
                }
            }
            else if (selectedItem is ExpressionEditorEntry expressionEntry)
            {
                if (expressionEntry.Execute(selectedValue.Text, ScopedData, out CSharpExpression expression))
                    UpdateValueFromInstance(expression.IsEmpty ? string.Empty : expression.ToString());
            }
            else
                throw new Exception("Unknown optional item specified.");
        }

        /// <summary>
        /// Adds relevant items to the ValueOptionControl based on the specified DataType.
        /// </summary>
        private void AddOptionalItems()
        {
            var window = Window.GetWindow(this);
            if (DataType != null)
            {
                // false is added before true, which fixes their order in the option list.
                if (DataType.IsCompiledType<bool>(true))
                {
                    valueOptionControl.AddOptionalItem(new SimpleTypeEditorEntry(false), typeof(bool).GetImageTemplate(Controller.ComponentManager), Controller);
                    valueOptionControl.AddOptionalItem(new SimpleTypeEditorEntry(true), typeof(bool).GetImageTemplate(Controller.ComponentManager), Controller);
                }
                else if (DataType.IsCompiledType<string>())
                {
                    valueOptionControl.AddOptionalItem(new TextEditorEntry(), IconManager.GetIcon(AppIcon.Markup), Controller);
                }
                else if (DataType.IsSimpleEnum(out Type enumType))
                {
                    // Add all Enum valid values as an optional value so they can be selected directly
                    foreach (var name in Enum.GetNames(enumType).OrderByDescending(n => n))
                        valueOptionControl.AddOptionalItem(new SimpleTypeEditorEntry(name), typeof(object).GetImageTemplate(Controller.ComponentManager), Controller);
                }

                // This is a separate chain from the one above, so a list or complex-type editor
                // can appear alongside the bool, string or enum entries.
                if (DataType.IsList)
                {
                    valueOptionControl.AddOptionalItem(new InstanceSetCollectionEditor.InstanceSetCollectionEditor(window, true), IconManager.GetIcon(AppIcon.List), Controller);
                }
                else if (DataType.IsEditableComplexType())
                {
                    valueOptionControl.AddOptionalItem(new InstanceSetFieldsEditor.InstanceSetFieldsEditor(window, true), IconManager.GetIcon(AppIcon.DataDefinition), Controller);
                }
            }
            // The expression editor is always offered, even when DataType is null.
            valueOptionControl.AddOptionalItem(new ExpressionEditorEntry(Controller), IconManager.GetIcon(AppIcon.Expression), Controller);
        }

        /// <summary>
        /// Adds a list of handlers to improve user experience when navigating with keyboard.
        /// </summary>
        private void SelectedValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This checks physical key state through Keyboard rather than e.Key. Alt+Down is
            // marked handled, so the caret does not move. It raises Click on the toggle, which
            // runs displayValuesButton_Click and opens the popup. IsChecked is set later, in the
            // Opened handler.
            if (Keyboard.IsKeyDown(Key.Down))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    e.Handled = true;
                    popupToggle.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }

            // Ctrl+0 clears the value. e.Handled is not set here.
            if (Keyboard.IsKeyDown(Key.D0))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+0 sets the value to null.
                    UpdateValueFromInstance(null);
                }
            }
        }

        /// <summary>
        /// Selects the entire selectedValueText textbox text value when the control has selection focus (via keyboard navigation).
        /// </summary>
        private void SelectedValue_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
