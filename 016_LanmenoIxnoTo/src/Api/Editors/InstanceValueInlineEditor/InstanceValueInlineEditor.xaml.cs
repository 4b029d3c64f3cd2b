/*
 * Inline property-grid value editor that reads its PropertyItemValue from DataContext and resolves
 * scoped data and a controller from the owning component. A popup lists scoped values followed by
 * optional editor entries. When the popup closes, or when the launch button is clicked, the chosen
 * item goes to UpdateValueFromOptionalItems. That method either writes a string value directly or
 * queues a modal editor on the UI thread and stores its result in the designer property. The
 * launch button is refreshed on load and again whenever the designer property's value changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Controls.ImageInverterControl;
using Lanmeno.IxnoTo.Api.Controls.ValueOptionControl;
using Lanmeno.IxnoTo.Api.Editors.CustomTextEditor;
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Wpf.PropertyGrid;
using Function = Lanmeno.IxnoTo.Api.Model.Function;
using Service = Lanmeno.IxnoTo.Api.Model.Service;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceValueInlineEditor
{
    /// <summary>
    /// Interaction logic for InstanceValueInlineEditor.xaml
    /// </summary>
    public partial class InstanceValueInlineEditor
    {
        /// <summary>
        /// Every handler below relies on DataContext being a PropertyItemValue; the
        /// PropertyItemValue getter throws for any other DataContext.
        /// </summary>
        public InstanceValueInlineEditor()
            => InitializeComponent();

        /// <summary>
        /// The value edited by the selected property grid item.
        /// </summary>
        public PropertyItemValue PropertyItemValue
            => DataContext as PropertyItemValue ?? throw new Exception("DataContext must be of type " + nameof(PropertyItemValue) + ".");

        /// <summary>
        /// The as-cast gives null instead of throwing when the item's value is not an
        /// IDesignerProperty.
        /// </summary>
        private IDesignerProperty DesignerProperty
            => PropertyItemValue?.Value as IDesignerProperty;

        /// <summary>
        /// Only Function and Service components supply scoped data; any other component type
        /// throws, so the popup and the editors work only for those two.
        /// </summary>
        private ScopedData ScopedData
            => PropertyItemValue.ParentProperty.Component switch
            {
                Function function => function.DomainItem.GetDataInScope(),
                Service service => service.DomainItem.GetDataInScope(),
                _ => throw new Exception("Unhandled component type: [" + PropertyItemValue.ParentProperty.Component.GetType().Name + "]")
            };

        /// <summary>
        /// The component must be a UIItem to provide a controller; otherwise this getter throws.
        /// </summary>
        private UIController Controller
            => PropertyItemValue.ParentProperty.Component is UIItem uiItem ? uiItem.Controller
                : throw new Exception("Cannot retrieve controller from type [" + PropertyItemValue.ParentProperty.Component.GetType().Name + "].");

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Subscribe to when DesignerProperty's value changes
            this.DesignerProperty.ValueChanged += (_, _) => UIHelpers.ExecuteOnUIThread(RefreshLaunchEditorButton);

            // The handler above reacts only to later changes, so the button is also set up once
            // here for the current value.
            RefreshLaunchEditorButton();
        }

        private void OpenValueContainerToggleButton_Click(object sender, RoutedEventArgs e)
            => this.OpenValueContainer();

        /// <summary>
        /// Alt+Down opens the value popup, checked from keyboard state rather than from the event's
        /// key.
        /// </summary>
        private void PropertyInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Down))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    this.OpenValueContainer();
                    // Marking the event handled stops the key press from reaching the input
                    // control.
                    e.Handled = true;
                }
            }
        }

        private void OpenValueContainer()
        {
            // The popup is made at least as wide as this control before it opens.
            this.valueContainerPopup.MinWidth = this.ActualWidth;
            this.valueContainerPopup.IsOpen = true;
        }

        private void ValueContainerPopup_Opened(object sender, EventArgs e)
        {
            // Set SelectedItem to null to guarantee that the SelectionChanged event of ValueOptionControl
            // fires when the selected value (ExpressionEditorEntry) is re-selected.
            this.valueOptionControl.SelectedItem = null;

            // The third argument is true only when the property allows dynamic values, that is,
            // expressions.
            this.valueOptionControl.ShowValues(this.Controller, this.ScopedData, this.DesignerProperty.ValueUsage == ValueUseOption.Dynamic, this.DesignerProperty);

            // Add optional items after showing scoped values
            this.AddOptionalItems();

            // Try to focus current value - this might be a child value
            string childToFocus = this.PropertyItemValue.StringValue.IsExpression()
                && this.PropertyItemValue.StringValue.ToLiteral() is string valueliteral
                && valueliteral.IsItemReferenceExpression()
                    ? valueliteral.NormalizeItemReferenceExpression()
                    : null;

            // childToFocus is the normalized reference only when the current value is an
            // expression whose literal is an item reference expression; otherwise it is null.
            this.valueOptionControl.FocusControl(childToFocus);

            // Set ToggleButton to pressed state
            this.openValueContainerToggleButton.IsChecked = true;
        }

        /// <summary>
        /// SelectedItem was cleared when the popup opened, so a null here means nothing was picked
        /// and the value stays as it was.
        /// </summary>
        private void ValueContainerPopup_Closed(object sender, EventArgs e)
        {
            // Process selected value
            if (this.valueOptionControl.SelectedItem is object selectedItem)
            {
                if (selectedItem is string simpleValue)
                {
                    // Plain strings come from the scoped value list and are stored as an
                    // expression.
                    this.PropertyItemValue.StringValue = simpleValue.ToExpression();
                }
                else
                {
                    // Any non-string item is an editor entry or a boolean entry, and it is logged
                    // as opened from the dropdown.
                    this.UpdateValueFromOptionalItems(selectedItem, EditorOpenedAction.Dropdown);
                }
            }

            // Set ToggleButton to unpressed state
            this.openValueContainerToggleButton.IsChecked = false;
        }

        private void RefreshLaunchEditorButton()
        {
            // Show the launch editor button only if this property has a dedicated editor
            if (this.DesignerProperty.GetPreferredEditorType() == LaunchEditorType.None)
            {
                this.launchEditorButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.launchEditorButton.Visibility = Visibility.Visible;

                //Set the launch editor button image template
                ControlTemplate launchEditorImageTemplate
                    = LaunchEditorHelpers.GetLaunchEditorIcon(this.DesignerProperty);

                // SetCurrentValue changes the template without replacing any binding on
                // ImageTemplateProperty.
                this.launchEditorImage.SetCurrentValue(ImageInverterControl.ImageTemplateProperty, launchEditorImageTemplate);
            }
        }

        private void LaunchEditorButton_Click(object sender, RoutedEventArgs e)
        {
            // A new editor instance is created on each click; a preferred type that is not listed
            // here throws.
            object editorItem = this.DesignerProperty.GetPreferredEditorType() switch
            {
                LaunchEditorType.Expression => new ExpressionEditorEntry(this.Controller),
                LaunchEditorType.Text => new TextEditorEntry(),
                LaunchEditorType.List => new InstanceSetCollectionEditor.InstanceSetCollectionEditor(),
                LaunchEditorType.Fields => new InstanceSetFieldsEditor.InstanceSetFieldsEditor(),
                LaunchEditorType.Custom => new PropertyEditorEntry(this.DesignerProperty.Editor),
                _ => throw new Exception("Unhandled launch editor type: " + this.DesignerProperty.GetPreferredEditorType().ToString()),
            };

            this.UpdateValueFromOptionalItems(editorItem, EditorOpenedAction.Button);
        }

        private void AddOptionalItems()
        {
            // A custom editor entry is offered whenever the property declares an Editor, whatever
            // its ValueUsage.
            if (this.DesignerProperty.Editor is not null)
            {
                PropertyEditorEntry customEditorEntry = new(this.DesignerProperty.Editor);

                // Use default icon for the custom editor
                this.valueOptionControl.AddOptionalItem(customEditorEntry, IconManager.GetIcon(AppIcon.LaunchEditor), this.Controller);
            }

            // The ExpressionEditor is enabled for all types, but shown only if expressions are allowed
            if (this.DesignerProperty.ValueUsage == ValueUseOption.Dynamic)
            {
                this.valueOptionControl.AddOptionalItem(new ExpressionEditorEntry(this.Controller), IconManager.GetIcon(AppIcon.Expression), this.Controller);

                if (this.DesignerProperty.TypeReference is not null)
                {
                    // Nullable bool also counts as boolean here, while the string check below
                    // excludes nullable types. Both True and False entries use the same bool
                    // image.
                    if (DesignerProperty.TypeReference.IsCompiledType<bool>(allowNullable: true))
                    {
                        // For boolean types, add "True" and "False" values
                        this.valueOptionControl.AddOptionalItem(
                            new BooleanEditorEntry(true),
                            Extensions.ImageExtensions.GetImageTemplate(typeof(bool), this.Controller.PluginManager),
                            this.Controller);

                        this.valueOptionControl.AddOptionalItem(
                            new BooleanEditorEntry(false),
                            Extensions.ImageExtensions.GetImageTemplate(typeof(bool), this.Controller.PluginManager),
                            this.Controller);
                    }
                    else if (DesignerProperty.TypeReference.IsCompiledType<string>(allowNullable: false))
                        this.valueOptionControl.AddOptionalItem(new TextEditorEntry(), IconManager.GetIcon(AppIcon.TextEditor), this.Controller);

                    // The list and fields editors are offered only when no custom editor exists.
                    // Enumerable is checked first, so a type that is both enumerable and complex
                    // gets only the list editor.
                    if (this.DesignerProperty.Editor is null)
                    {
                        if (this.DesignerProperty.TypeReference.IsEnumerable)
                        {
                            ControlTemplate instanceSetCollectionTemplate = IconManager.GetIcon(AppIcon.ValuesListEditor);

                            // For collection types, add "Values List Editor"
                            this.valueOptionControl.AddOptionalItem(new InstanceSetCollectionEditor.InstanceSetCollectionEditor(), instanceSetCollectionTemplate, this.Controller);
                        }
                        else if (this.DesignerProperty.TypeReference.IsEditableComplexType())
                        {
                            // For complex types, add "Values Editor"
                            this.valueOptionControl.AddOptionalItem(new InstanceSetFieldsEditor.InstanceSetFieldsEditor(), IconManager.GetIcon(AppIcon.ValuesEditor), this.Controller);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each editor launch is queued through the controller's long-running task manager, and the
        /// returned task is discarded, so this method returns before the editor is shown.
        /// </summary>
        private void UpdateValueFromOptionalItems(object selectedItem, EditorOpenedAction action)
        {
            // Update the value of the grid item asynchronously by opening an editor or simply inserting an expression

            // Wrapper for queuing the action to execute it asynchronously. Used for all clauses below.
            Task ExecuteEditValueActionAsync(Action editValueAction)
                => this.Controller.LongRunningTaskManager.QueueToExecuteOnUIThreadAsync(editValueAction);

            // A PropertyEditorEntry whose editor type differs from the property's current Editor
            // type matches no case and falls through to the default throw.
            switch (selectedItem)
            {
                //If we are creating a custom editor property, edit it
                case PropertyEditorEntry propertyEditorEntry when
                    propertyEditorEntry.PropertyEditorType == this.DesignerProperty.Editor.GetType():

                    DesignerAnalyticsEditors.EditorOpened(DesignerAnalyticsClient.Log, propertyEditorEntry.PropertyEditorType, action);

                    // The component is passed as a UIItem together with the property id, and the
                    // custom editor is left to apply the value.
                    ExecuteEditValueActionAsync(() => PropertyEditorHelpers.EditValue(propertyEditorEntry.PropertyEditor, this.PropertyItemValue.ParentProperty.Component as UIItem, this.DesignerProperty.Id));
                    return;

                //Else if it is an expression, edit it
                case ExpressionEditorEntry expressionEditorEntry:

                    DesignerAnalyticsEditors.EditorOpened<ExpressionEditorEntry>(DesignerAnalyticsClient.Log, action);

                    // The property is written only when Execute returns true; a cancelled dialog
                    // leaves the value untouched.
                    ExecuteEditValueActionAsync(() => {
                        // An empty expression resets the property to its type's default value
                        // (null without a type) instead of storing an empty expression.
                        if (expressionEditorEntry.Execute(this.DesignerProperty.Value, this.ScopedData, out CSharpExpression expressionResult, this.DesignerProperty))
                            this.DesignerProperty.Value = expressionResult.IsEmpty ? (object)this.DesignerProperty.TypeReference?.GetDefaultValue() : expressionResult;
                    });
                    return;

                //Else if it is a fields editor, edit it
                case InstanceSetFieldsEditor.InstanceSetFieldsEditor instanceSetFieldsEditor:

                    // A compiled type that is not a complex compiled type returns silently, with
                    // no analytics event and no editor shown.
                    if (this.DesignerProperty.TypeReference.IsCompiled
                        && !this.DesignerProperty.TypeReference.IsComplexCompiledType())
                        return;

                    DesignerAnalyticsEditors.EditorOpened<InstanceSetFieldsEditor.InstanceSetFieldsEditor>(DesignerAnalyticsClient.Log, action);

                    ExecuteEditValueActionAsync(() => {
                        // DisplayName becomes the editor's path, and on OK Value holds the view
                        // model's ToJson output.
                        if (instanceSetFieldsEditor.Execute(this.DesignerProperty.TypeReference, this.DesignerProperty.Value, this.ScopedData, this.DesignerProperty.DisplayName, this.Controller))
                            this.DesignerProperty.Value = instanceSetFieldsEditor.Value;
                    });
                    return;

                //Else if it is an instance set editor, edit it
                case InstanceSetCollectionEditor.InstanceSetCollectionEditor instanceSetCollectionEditor:

                    // The opening is logged before the enumerable check, so it is recorded even
                    // when a non-enumerable type shows no editor.
                    DesignerAnalyticsEditors.EditorOpened<InstanceSetCollectionEditor.InstanceSetCollectionEditor>(DesignerAnalyticsClient.Log, action);

                    if (this.DesignerProperty.TypeReference.IsEnumerable)
                    {
                        ExecuteEditValueActionAsync(() => {
                            if (instanceSetCollectionEditor.Execute(this.DesignerProperty.TypeReference, this.DesignerProperty.Value, this.ScopedData, this.DesignerProperty.DisplayName, this.Controller))
                                this.DesignerProperty.Value = instanceSetCollectionEditor.Value;
                        });
                    }
                    return;

                //For boolean entries, just write the boolean value
                case BooleanEditorEntry booleanEditorEntry:
                    // Boolean entries are written at once, with no queued dialog and no analytics
                    // event; bool.ToString gives "True" or "False".
                    this.PropertyItemValue.StringValue = booleanEditorEntry.Value.ToString();
                    return;

                //For any other string type, launch the text editor
                case TextEditorEntry textEditorEntry:

                    DesignerAnalyticsEditors.EditorOpened<TextEditorEntry>(DesignerAnalyticsClient.Log, action);

                    // The current value is captured before queueing, and null becomes an empty
                    // string, so the text editor opens with the value as it was at selection time.
                    string value = this.DesignerProperty.Value == null ? string.Empty : this.DesignerProperty.Value.ToString();

                    // Pop the text editor
                    ExecuteEditValueActionAsync(() => {
                        // Unlike the other editors, the text result is written through StringValue
                        // rather than directly to the designer property's Value.
                        if (textEditorEntry.Execute(value, out string result))
                            this.PropertyItemValue.StringValue = result;
                    });
                    return;

                default:
                    // Reached by unknown item types and by custom editor entries that fail the
                    // type-match guard above.
                    throw new Exception("Unknown optional item specified.");
            }
        }

        /// <summary>
        /// Being a record, two entries with the same flag compare equal.
        /// </summary>
        private record BooleanEditorEntry(bool Value)
        {
            /// <summary>
            /// Overrides the record's generated member listing, so the entry renders as just True
            /// or False.
            /// </summary>
            public override string ToString()
                => this.Value.ToString();
        }
    }
}
