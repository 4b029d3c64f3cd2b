/*
 * Shows the type held by a parent TypeReferenceEditor as text and lets the user pick another type
 * from a popup. The two-argument constructor watches the parent's Value property while the control
 * is loaded, and each change re-runs SetTypeName. SetTypeName works out a display name and a
 * validity flag, then pushes them into the text box, the validator and the edit button. Opening
 * the popup fills TypeOptionControl from the parent's include settings; closing it writes the
 * selection back into the parent's Value. Every property reads through parent, so without one the
 * reads return defaults and writes to Value are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.UI.Controls.TextBoxValidator;
using Lanmeno.IxnoTo.API;
using Lanmeno.IxnoTo.API.Controls.TypeOptionControl;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.UI.Editors;

namespace Lanmeno.IxnoTo.API.Editors
{
    /// <summary>
    /// Interaction logic for TypeSelector.xaml
    /// Its Used By TypeReferenceEditor.
    /// </summary>
    public partial class TypeSelector : UserControl
    {
        #region Fields
        private UIController controller;
        private TypeReferenceEditor parent;
        /// <summary>
        /// Set by SetTypeName and read by UpdateTextBoxForTypeChanges, so the result is kept even
        /// while the control is not yet loaded.
        /// </summary>
        private bool isTypeValid;
        #endregion

        public TypeSelector(UIController controller, TypeReferenceEditor parent)
            : this()
        {
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));

            // A property descriptor lets this control observe the parent's Value without the
            // parent raising its own event.
            var valueDescriptor = DependencyPropertyDescriptor.FromProperty(TypeReferenceEditor.ValueProperty, typeof(TypeReferenceEditor));
            EventHandler valueChangedHandler = (sender, args) => SetTypeName();
            Loaded += (sender, args) =>
            {
                // Removing before adding keeps the handler registered once, even if Loaded fires
                // again when the control re-enters the visual tree.
                valueDescriptor.RemoveValueChanged(parent, valueChangedHandler);
                valueDescriptor.AddValueChanged(parent, valueChangedHandler);
                // Needed on load because UpdateTextBoxForTypeChanges does nothing before the
                // control is loaded, so earlier validation state would never be shown.
                SetTypeName();
            };
            // Detaches from the parent so no handler stays registered on it after this control
            // leaves the tree.
            Unloaded += (sender, args) => valueDescriptor.RemoveValueChanged(parent, valueChangedHandler);
        }

        /// <summary>
        /// Used alone, controller and parent stay null, so the include properties fall back to
        /// their defaults and Value reads as null.
        /// </summary>
        public TypeSelector()
        {
            InitializeComponent();
            DataContextChanged += DataContextChangedHandler;
        }

        #region Properties
        /// <summary>
        /// Proxies the parent's Value; setting it triggers the value-changed handler, which
        /// refreshes the displayed name.
        /// </summary>
        private ITypeReference Value
        {
            get => parent?.Value;
            set
            {
                if (parent != null)
                    parent.Value = value;
            }
        }

        private bool IncludeDefault => parent?.IncludeDefault ?? false;

        private bool IncludeBuiltInListTypes => parent?.IncludeBuiltInListTypes ?? false;

        private bool IncludeCustomTypes => parent?.IncludeCustomTypes ?? false;

        private TypeReferenceEditor.DisplayOption IncludeBuiltInCompiledTypes => parent?.IncludeBuiltInCompiledTypes ?? TypeReferenceEditor.DisplayOption.DefaultStyle;

        private string BuiltInCompiledTypes => parent?.BuiltInCompiledTypes ?? string.Empty;

        private bool IncludePluginTypes => parent?.IncludePluginTypes ?? false;
        #endregion

        #region Event Handlers
        /// <summary>
        /// Closes a popup left open from the previous data context so it does not show stale
        /// options.
        /// </summary>
        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e) => TypeContainerPopup.IsOpen = false;

        private void DisplayValuesButton_Click(object sender, RoutedEventArgs e)
        {
            // Makes the popup at least as wide as the control.
            TypeContainerPopup.MinWidth = ActualWidth;
            TypeContainerPopup.IsOpen = true;
        }

        private void TypeContainerPopup_Opened(object sender, EventArgs e)
        {
            PopupToggle.IsChecked = true;
            ConfigurePopupOpenBinding(true);
            // The GotFocus redirect is removed while the popup is open, so focus can move into the
            // option list without being pulled back to the toggle.
            ConfigureFocusEvent(false);

            // Ensures previously toggled options will show correctly
            TypeOptionControl.SelectedItem = null;
            TypeOptionControl.SelectedValue = null;

            TypeOptionControl.ShowValues(
                controller,
                IncludeDefault,
                IncludeBuiltInListTypes,
                IncludeCustomTypes,
                IncludeBuiltInCompiledTypes,
                BuiltInCompiledTypes,
                IncludePluginTypes);

            // Any text containing "List" focuses the "List" entry, including a custom name such as
            // "MyListType"; other text focuses the entry of that name.
            var targetControl = Regex.Match(TypeNameTextBox.Text, "List").Success ? "List" : TypeNameTextBox.Text;
            TypeOptionControl.FocusControl(targetControl);
        }

        private void TypeContainerPopup_Closed(object sender, EventArgs e)
        {
            PopupToggle.IsChecked = false;
            ConfigurePopupOpenBinding(false);
            ConfigureFocusEvent(true);
            PopupToggleOnText.Focus();

            // An empty SelectedValue means nothing was chosen, so Value is left unchanged.
            if (string.IsNullOrEmpty(TypeOptionControl.SelectedValue))
                return;

            // If no type has been selected, use null
            if (TypeOptionControl.SelectedItem == null)
            {
                Value = null;
            }
            else switch (TypeOptionControl.SelectedItem)
            {
                // A list selected while the current value is already a list is rejected by
                // ValueCanBeUpdated, keeping the existing list.
                case ITypeReference typeReference:
                    if (ValueCanBeUpdated(typeReference))
                        Value = typeReference;
                    break;
                case Lanmeno.Beltaro.Domain.CustomType customType:
                    Value = customType.ToTypeReference();
                    break;
            }
            
            // Update type name after type inheritance is updated
            SetTypeName();
        }
        #endregion

        private void SetEditTypeButtonVisibility()
        {
            // The edit button only applies to list values, whose element type is edited through
            // the dialog.
            EditTypeButton.Visibility = (Value != null && Value.IsList)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns false only when the current value is a list and the selection is also a list.
        /// For example, with a list set, picking a list returns false, while picking a non-list
        /// type returns true. With no current value, it returns true.
        /// </summary>
        private bool ValueCanBeUpdated(ITypeReference selectedTypeReference)
        {
            if (Value != null)
            {
                // When changing from list of static to static or vice-versa, the value can be updated
                if (Value == null || Value.IsList)
                {
                    return !selectedTypeReference.IsList;
                }
            }
            return true;
        }

        private void UpdateTextBoxForTypeChanges()
        {
            // Before load this returns early; the Loaded handler calls SetTypeName again, which
            // brings the display up to date.
            if (!IsLoaded)
                return;

            // Update the text box/validation to correspond with whether the set display type is valid
            TypeNameTextBox.SetValue(TextBoxValidator.IsValidProperty, isTypeValid);

            // A false flag shows the "Invalid type" message; a true flag clears it.
            if (!isTypeValid)
            {
                // Type does not exist => invalid
                TypeNameTextBox.SetValue(TextBoxValidator.ValidationMessageProperty, "Invalid type");
            }
            else
            {
                TypeNameTextBox.SetValue(TextBoxValidator.ValidationMessageProperty, null);
            }
        }

        /// <summary>
        /// Checks cases in order: null, custom type, list, other. A null value shows "None" and
        /// counts as valid only when IncludeDefault is set; otherwise the name is empty and
        /// invalid. A value that matches no known type likewise ends with empty text and is marked
        /// invalid.
        /// </summary>
        private void SetTypeName()
        {
            // Get the type text to display, and whether it is valid.
            var isTypeValid = false;
            var typeName = string.Empty;

            // If type reference is null, then print "None" if default type is selected
            if (Value == null)
            {
                if (IncludeDefault)
                {
                    isTypeValid = true;
                    typeName = "None";
                }
            }
            else if (Value is CustomTypeReference)
            {
                // If a custom type reference then as path is stored as a qualified path we will have to do a look up in case it has been changed.
                var customTypeRef = Value as CustomTypeReference;
                var path = customTypeRef.QualifiedPath;
                Solution currentSolution = controller != null && controller.CurrentSolution != null ? controller.CurrentSolution : null;
                if (currentSolution != null)
                {
                    // The stored qualified path can be outdated, so the type is looked up by Id.
                    // SingleOrDefault throws if two custom types share the Id; if none is found,
                    // the stored path is kept.
                    var customType = currentSolution.AllCustomTypes.SingleOrDefault(ct => ct.Id == customTypeRef.Id);
                    if (customType != null)
                    {
                        path = customType.QualifiedPath;
                    }
                }

                // Validity comes from the reference itself, not from whether the lookup succeeded.
                isTypeValid = customTypeRef.IsValid;
                typeName = NamedItemUtilities.GetDisplayQualifiedPath(path);
            }
            else if (Value.IsList)
            {
                isTypeValid = IsTypeValid(Value);
                typeName = Value.GetDisplayType(controller.ComponentManager, false);
            }
            else if (controller != null)
            {
                // Non-list values are matched by equality against every type the component manager
                // knows.
                var matchingType = Value.IsList
                    ? controller.ComponentManager.BuiltInTypes.FirstOrDefault(t => t.TypeReference.IsList)
                    : controller.ComponentManager.Types.FirstOrDefault(t => t.TypeReference.Equals(Value));

                if (matchingType != null)
                {
                    isTypeValid = true;
                    typeName = matchingType.GetDisplayName();
                }
            }

            // Set the text box/validation to correspond with whether the current type is valid
            PopupToggleOnText.ToolTip = TypeNameTextBox.Text = typeName;

            // The local variable shadows the field, so the result is copied to the field here
            // before being applied.
            this.isTypeValid = isTypeValid;
            UpdateTextBoxForTypeChanges();

            SetEditTypeButtonVisibility();
        }

        /// <summary>
        /// Recurses through list element types until it reaches a non-list. For example, a list of
        /// lists of custom type X recurses twice, then is valid only if X's Id exists in the
        /// current solution.
        /// </summary>
        private bool IsTypeValid(ITypeReference typeReference)
        {
            if (typeReference is CustomTypeReference elementType)
            {
                // If a custom type reference then it is stored as a qualified path and we will have to do a look up in case it has been changed.
                return controller.CurrentSolution?.AllCustomTypes.FirstOrDefault(ct => ct.Id == elementType.Id) != null;
            }

            return typeReference.IsList 
                ? IsTypeValid(typeReference.GetEnumerableContentType()) 
                : typeReference != null;
        }

        /// <summary>
        /// The existing binding is always cleared first, so repeated opens never stack bindings.
        /// The OneWayToSource mode sends values only from the option control's close property to
        /// the popup's IsOpen, through the converter, letting the option control close the popup.
        /// </summary>
        private void ConfigurePopupOpenBinding(bool addBinding)
        {
            BindingOperations.ClearBinding(TypeOptionControl, TypeOptionControl.closeControlProperty);
            if(!addBinding) return;

            var binding = new Binding(Popup.IsOpenProperty.Name);
            binding.ElementName = TypeContainerPopup.Name;
            binding.Mode = BindingMode.OneWayToSource;
            binding.Converter = new Converters.InverseBooleanConverter();
            TypeOptionControl.SetBinding(TypeOptionControl.closeControlProperty, binding);
        }

        private void ConfigureFocusEvent(bool add)
        {
            // Added while the popup is closed, so focus given to the control moves on to the
            // toggle.
            if(add) GotFocus +=UserControl_GotFocus;
            else GotFocus -=UserControl_GotFocus;
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {     
            // Ignores any object that is not a TypeSelector.
            if (!(d is TypeSelector typeSelector))
                return;

            typeSelector.SetTypeName();
        }

        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            PopupToggleOnText.Focus();
        }

        private void PopupToggleOnText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Prevent space key from triggering editor open/close
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            // Handle alt+down event (standard way to open dropdown on the keyboard)
            // Since currently the button containing this cannot receive keyboard focus, 
            // catch the event here
            if (Keyboard.IsKeyDown(Key.Down) 
                && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
            {
                e.Handled = true;
                PopupToggleOnText.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void OpenSelectTypeDialog_Click(object sender, RoutedEventArgs e)
        {
            // Called from the edit button, which is visible only for list values, so the dialog is
            // seeded with the current list's element type.
            var dialog = new SelectTypeEditor.SelectTypeDialog(controller.CurrentSolution);
            Window parentWindow = Window.GetWindow(parent);
            dialog.Owner = parentWindow;
            dialog.SetDataType(Value.GetEnumerableContentType());
            dialog.NotifyParentTypeChanged += ChildDataTypeChanged;
            dialog.Execute();
        }

        private void ChildDataTypeChanged(ITypeReference typeReference)
        {
            // The chosen type is applied only while the value is still a list and the dialog
            // returned a type; it is wrapped in a new list to replace the element type.
            if (Value.IsList && typeReference != null)
            {
                Value = TypeReference.CreateList(typeReference);
            }
        }
    }
}
