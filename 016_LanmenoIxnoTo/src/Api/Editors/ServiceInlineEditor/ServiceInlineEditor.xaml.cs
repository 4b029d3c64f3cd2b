/*
 * Edits a service reference inside a property grid, whose DataContext is a PropertyItemValue
 * holding the reference either directly or wrapped in an IDesignerProperty. Each time a non-null
 * DataContext is set, the text box shows the reference's dotted path, and it re-renders whenever
 * the item raises PropertyChanged. The toggle opens a popup that matches the editor's width. On
 * open, the option list is filled from the solution of the owning Function, and the current
 * reference is preselected. On close, a selection with a different id is written back as a new
 * ServiceReference.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Controls.ServiceOptionControl;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.Wpf.PropertyGrid;
using Function = Lanmeno.IxnoTo.Api.Model.Function;

namespace Lanmeno.IxnoTo.Api.Editors.ServiceInlineEditor
{
    /// <summary>
    /// Interaction logic for ServiceInlineEditor.xaml
    /// </summary>
    public partial class ServiceInlineEditor : UserControl
    {
        public ServiceInlineEditor()
        {
            InitializeComponent();
            DataContextChanged += ServiceInlineEditor_DataContextChanged;
        }

        private void ServiceInlineEditor_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is not null)
            {
                RefreshDisplayedValue();
                // A handler is attached on each DataContext assignment, so later changes to the
                // item refresh the shown text.
                GetPropertyItemValue().PropertyChanged += (_, _) => RefreshDisplayedValue();
            }
        }

        private void PopupToggle_Click(object sender, RoutedEventArgs e)
        {
            ValueContainerPopup.Width = ActualWidth;
            ValueContainerPopup.IsOpen = true;
        }

        private void ValueContainerPopup_Opened(object sender, EventArgs e)
        {
            PopupToggleButton.IsChecked = true;
            ServiceOptionControl.RefreshValues(GetSolution());

            var value = GetServiceReference();
            if (value is not null)
            {
                ServiceOptionControl.SetSelectedService(value);
            }
        }

        private void ValueContainerPopup_Closed(object sender, EventArgs e)
        {
            PopupToggleButton.IsChecked = false;

            var selectedValue = ServiceOptionControl.SelectedService;

            if (selectedValue is not null)
            {
                var currentValue = GetServiceReference();

                // Comparing by id means reselecting the current service writes nothing, while a
                // null current reference makes any selection count as new.
                if (selectedValue.Id != currentValue?.Id)
                {
                    SetServiceReference(ServiceReference.Create(selectedValue));
                }
            }
        }

        private void RefreshDisplayedValue()
        {
            var item = GetServiceReference();
            if (item is null)
            {
                SetDisplayedValue(string.Empty);
                return;
            }

            // An invalid reference is not looked up in the solution; its stored Name is shown
            // instead.
            if (!item.IsValid)
            {
                SetDisplayedValue(item.Name);
                return;
            }

            // First throws if no service in the solution has this id.
            var service = GetSolution().AllServices
                .First((p) => p.Id == item.Id);
            SetDisplayedValue(service.QualifiedPath.GetDisplayQualifiedPath("."));
        }

        /// <summary>
        /// If the parent component is not a Function, the cast yields null and reading DomainItem
        /// throws.
        /// </summary>
        private Solution GetSolution()
            => (GetPropertyItemValue().ParentProperty.Component as Function)!
                .DomainItem
                .GetSolution();

        private void SetDisplayedValue(string displayedValue) =>
            TextBoxTransparentButton.ToolTip = ServiceNameTextBox.Text = displayedValue;

        private IServiceReference? GetServiceReference()
        {
            var propertyItemValue = GetPropertyItemValue();
            // A value wrapped in a designer property is unwrapped before the cast.
            return (IServiceReference?)(propertyItemValue.Value is IDesignerProperty desProp
                ? desProp.Value
                : propertyItemValue.Value);
        }

        private void SetServiceReference(IServiceReference value)
        {
            var propertyItemValue = GetPropertyItemValue();

            if (propertyItemValue.Value is IDesignerProperty desProp)
            {
                desProp.Value = value;
            }
            else
            {
                propertyItemValue.Value = value;
            }
        }

        private PropertyItemValue GetPropertyItemValue()
            => (PropertyItemValue?)DataContext ?? throw new NullReferenceException("DataContext cannot be null.");
    }
}
