using ICSharpCode.AvalonEdit;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.IxnoTo.Api.Editors.SelectTypeEditor;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.Api.Controls.Common;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Controls;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.IxnoTo.Api.Converters;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.IxnoTo.Api.Controls
{
    /// <summary>
    /// Interaction logic for typeReferenceSelector.xaml
    /// </summary>
    public partial class TypeReferenceSelector : UserControl
    {
        /// <summary>
        /// Hosting control whose Value and Include* settings this view reads and writes; it stays
        /// null only when the parameterless constructor is used alone.
        /// </summary>
        private readonly UIController controller;
        private readonly Sdk.UI.Controls.TypeReferenceSelector parent;
        private bool isTypeValid;

        /// <summary>
        /// Both arguments are required; a null for either throws before any handler is attached.
        /// </summary>
        public TypeReferenceSelector(UIController controller, Sdk.UI.Controls.TypeReferenceSelector parent) : this()
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));
            // Refreshes the shown name whenever the hosting control's Value changes, including
            // changes made by this control itself, while this control is loaded.
            var valueDescriptor = DependencyPropertyDescriptor.FromProperty(Sdk.UI.Controls.TypeReferenceSelector.ValueProperty, typeof(Sdk.UI.Controls.TypeReferenceSelector));
            EventHandler valueChangedHandler = (sender, args) =>
            {
                SetTypeName();
            };

            // The text box validation state is only applied once loaded, so the name is set again
            // on Loaded.
            Loaded += (sender, args) =>
            {
                valueDescriptor.RemoveValueChanged(parent, valueChangedHandler);
                valueDescriptor.AddValueChanged(parent, valueChangedHandler);
                SetTypeName();
            };
            Unloaded += (sender, args) =>
            {
                valueDescriptor.RemoveValueChanged(parent, valueChangedHandler);
            };
        }

        public TypeReferenceSelector()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.DataContextChangedHandler);
        }

        /// <summary>
        /// Reads and writes through to the hosting control; without it, reads give null and writes
        /// are ignored.
        /// </summary>
        private ITypeReference Value
        {
            get { return parent?.Value; }
            set { if (parent != null) parent.Value = value; }
        }

        private bool IncludeDefault
        {
            // Each Include* option falls back to a fixed default when there is no hosting control.
            get { return parent?.IncludeDefault ?? false; }
        }

        private bool IncludeBuiltInListTypes
        {
            get { return parent?.IncludeBuiltInListTypes ?? false; }
        }

        private bool IncludeCustomTypes
        {
            get { return parent?.IncludeCustomTypes ?? false; }
        }

        private Sdk.UI.Controls.TypeReferenceSelector.DisplayOption IncludeBuiltInCompiledTypes
        {
            get { return parent?.IncludeBuiltInCompiledTypes ?? Sdk.UI.Controls.TypeReferenceSelector.DisplayOption.All; }
        }

        private string BuiltInCompiledTypes
        {
            get { return parent?.BuiltInCompiledTypes ?? string.Empty; }
        }

        private bool IncludePluginTypes
        {
            get { return parent?.IncludePluginTypes ?? false; }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // If we received focus on this control rather than on a child element, we forward the focus
            // on to the type  selector of the type reference selector.
            if (e.OriginalSource == this && !TypeContainerPopup.IsOpen)
                MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Close popup element when user clicks away to another view.
            TypeContainerPopup.IsOpen = false;
        }

        private void DisplayValuesButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup is at least as wide as the whole selector.
            TypeContainerPopup.MinWidth = ActualWidth;
            TypeContainerPopup.IsOpen = true;
        }

        private void TypeContainerPopup_Opened(object sender, EventArgs e)
        {
            PopupToggle.IsChecked = true;
            // Links the option control's close request to the popup only while it is open; the
            // link is removed again on close.
            ConfigurePopupOpenBinding(true);
            // Clearing the previous selection lets Closed tell a new choice apart from the one
            // left over from the last opening.
            TypeOptionControl.SelectedItem = null;
            TypeOptionControl.SelectedValue = null;
            TypeOptionControl.ShowValues(controller, IncludeDefault, IncludeBuiltInListTypes, IncludeCustomTypes, IncludeBuiltInCompiledTypes, BuiltInCompiledTypes, IncludePluginTypes);

            // Finds the descriptor whose display name seeds the search text: generics match on
            // their generic definition, every list maps to the one standard list descriptor, and
            // other types need an exact match. First throws if nothing matches.
            TypeItemDescriptor GetItemDescriptor(ITypeReference typeReference)
            {
                if (typeReference.IsGenericType)
                {
                    var genericTypeDefinition = typeReference.GetGenericTypeDefinition();
                    return controller.PluginManager.Types.First(t => t.TypeReference.IsGenericType && t.TypeReference.GetGenericTypeDefinition().Equals(genericTypeDefinition));
                }
                else
                {
                    return typeReference.IsList
                        ? controller.PluginManager.StandardTypes.First(t => t.TypeReference.IsList)
                        : controller.PluginManager.Types.First(t => t.TypeReference.Equals(typeReference));
                }
            }

            // Custom types show their own name; a null value starts with an empty search.
            var searchText = Value == null
                ? string.Empty
                : Value is ICustomTypeReference customTypeReference
                    ? customTypeReference.Name
                    : GetItemDescriptor(Value).GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Always, true));
            TypeOptionControl.FocusControl(searchText);
        }

        private void TypeContainerPopup_Closed(object sender, EventArgs e)
        {
            PopupToggle.IsChecked = false;
            ConfigurePopupOpenBinding(false);
            // Focus goes back to the toggle so keyboard navigation continues from the selector.
            PopupToggleOnText.Focus();

            // An empty selected value means the popup was dismissed without a choice, so Value is
            // left alone.
            if (string.IsNullOrEmpty(TypeOptionControl.SelectedValue))
                return;

            // A selected value with no item sets Value to null.
            if (TypeOptionControl.SelectedItem == null)
            {
                Value = null;
            }
            else if (TypeOptionControl.SelectedItem is ITypeReference itemValue)
            {
                // Choosing the same generic definition or another list keeps the current value, so
                // element types set through the edit dialog are preserved.
                if (ValueCanBeUpdated(itemValue))
                    Value = itemValue;
            } 
            else if (TypeOptionControl.SelectedItem is Domain.CustomType customType)
            {
                Value = customType.ToCustomTypeReference();
            }

            // Called even when Value is unchanged, since the value-changed handler does not run
            // then.
            SetTypeName();
        }

        private void SetEditTypeButtonVisibility()
        {
            // The edit button only appears for generic or list types, which have an element type
            // to edit.
            EditTypeButton.Visibility = Value != null && (Value.IsGenericType || Value.IsList) ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool ValueCanBeUpdated(ITypeReference selectedTypeReference)
        {
            // True when there is no current value, or when the selection is neither the same
            // generic definition nor a list replacing a list.
            return Value == null || (!Value.IsGenericType || !selectedTypeReference.IsGenericType || !Value.GetGenericTypeDefinition().Equals(selectedTypeReference.GetGenericTypeDefinition())) && (!Value.IsList || !selectedTypeReference.IsList);
        }

        private void UpdateTextBoxForTypeChanges()
        {
            // Before loading, SetTypeName has to be called again from Loaded to apply this.
            if (!IsLoaded)
                return;

            // Set the errorstyle on the textbox when no value is set.
            TypeNameTextBox.SetValue(ValidatorTextBox.IsValidProperty, isTypeValid);
            TypeNameTextBox.SetValue(ValidatorTextBox.ValidationMessageProperty, isTypeValid ? null : "Invalid type");
        }

        /// <summary>
        /// Updates the shown name, tooltip, validity and edit button from the current Value.
        /// </summary>
        private void SetTypeName()
        {
            var typeIsValid = false;
            var typeValue = string.Empty;

            if (Value == null)
            {
                // A value of null means we accept any type.
                if (IncludeDefault)
                {
                    typeIsValid = true;
                    typeValue = "None";
                }
            }
            else if(Value is ICustomTypeReference customTypeReference)
            {
                // Use the updated path of custom type reference, since the path in the type reference may be out of date.
                var path = customTypeReference.QualifiedPath;
                var solution = controller != null && controller.CurrentSolution != null ? controller.CurrentSolution : null;
                if (solution != null)
                {
                    // SingleOrDefault throws if two custom types in the solution share the same
                    // Id.
                    var customType = solution.AllCustomTypes.SingleOrDefault(ct => ct.Id == customTypeReference.Id);
                    if (customType != null)
                        path = customType.QualifiedPath;
                }
                
                typeIsValid = customTypeReference.IsValid;
                typeValue = NamedItemUtilities.GetDisplayQualifiedPath(path, ".");
            }
            else
            {
                // Determine if the type at hand is a valid type by checking all generics as well as element types for arrays and lists.
                typeIsValid = IsTypeValid(Value);
                typeValue = Value.GetDisplayType(controller.PluginManager);
            }

            PopupToggleOnText.ToolTip = TypeNameTextBox.Text = typeValue;
            isTypeValid = typeIsValid;
            UpdateTextBoxForTypeChanges();
            SetEditTypeButtonVisibility();
        }

        /// <summary>
        /// Unwraps generic arguments first and list element types second; for example, a generic of
        /// a list of a custom type reduces to that custom type.
        /// </summary>
        private bool IsTypeValid(ITypeReference typeReference)
        {
            var elementType = typeReference;

            // For generics, get the argument of all nested generics, if they exist
            while (elementType.IsGenericType)
                elementType = elementType.GetGenericArgument();

            // If we are dealing with a list or collection, subsequently reduce to the content of the parent collection until we are left with a valid base type
            while (elementType.IsList)
                elementType = elementType.GetEnumerableContentType();

            // Currently, validity only matters for custom types
            return !(elementType is ICustomTypeReference customType) || (controller.CurrentSolution == null ? customType.IsValid : controller.CurrentSolution.AllCustomTypes.Any(ct => ct.Id == customType.Id));
        }

        #region Close popup on tab navigation
        // Since we want to allow for keyboard navigation in the type reference selector, we need to register that the selector has
        // lost focus, and then close it. This can be done by binding the close property of the option control to the IsOpen property
        // of the popup. So we do this when the popup is opened and delete it when it is closed

        private void ConfigurePopupOpenBinding(bool addBinding)
        {
            // Cleared every time so that opening twice never stacks up two bindings.
            BindingOperations.ClearBinding(TypeOptionControl, Controls.TypeOptionControl.TypeOptionControl.closeControlProperty);

            if (!addBinding)
                return;

            // OneWayToSource with an inverted value: when the option control sets its close
            // property to true, the popup's IsOpen becomes false.
            var closeControlBinding = new Binding(Popup.IsOpenProperty.Name)
            {
                ElementName = TypeContainerPopup.Name,
                Mode = BindingMode.OneWayToSource,
                Converter = new InverseBooleanConverter()
            };
            TypeOptionControl.SetBinding(Controls.TypeOptionControl.TypeOptionControl.closeControlProperty, closeControlBinding);
        }
        #endregion

        #region Handle enter press on toggle button

        /// <summary>
        /// Since the toggle button intercepts the Enter key and opens the TypeContainerPopup when it receives focus,
        /// handling clicks on the PopupToggleOnText button containing the toggle button will
        /// allow the OK default command of the dialog window to eat the Enter key command.
        /// </summary>
        private void PopupToggleOnText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // Marking the key handled keeps the toggle from opening the popup; sending Enter as an
            // access key then lets the dialog's default button act on it.
            e.Handled = true;
            AccessKeyManager.ProcessKey(null, "\r", false);
        }
        #endregion

        #region Handle editing of generic and list types
        /// <summary>
        /// Only reachable while Value is a generic or list type, since the button is otherwise
        /// hidden.
        /// </summary>
        private void OpenSelectTypeDialog_Click(object sender, RoutedEventArgs e)
        {
            var typeSelectorViewModel = new SelectTypeDialog(controller.CurrentSolution, new TypeReferenceSelectorProperties(false, IncludeBuiltInCompiledTypes, IncludeBuiltInListTypes, IncludeCustomTypes, IncludePluginTypes));
            var window = Window.GetWindow(parent);

            typeSelectorViewModel.Owner = window;
            // Edits the generic argument, or for a list its element type.
            typeSelectorViewModel.SetDataType(Value.IsGenericType ? Value.GetGenericArgument() : Value.GetEnumerableContentType());
            typeSelectorViewModel.NotifyParentTypeChanged += HandleArgumentTypeChanged;
            typeSelectorViewModel.Execute();
        }

        private void HandleArgumentTypeChanged(ITypeReference argumentType)
        {
            // Rebuilds the value around the new argument, keeping its generic definition or its
            // list form.
            Value = Value.IsGenericType ? Value.GetGenericTypeDefinition().MakeGeneric(argumentType) : Resolver.Get<ITypeReferenceFactory>().CreateList(argumentType);
        }
        #endregion
    }
}
