using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Lanmeno.Wpf.PropertyGrid.Transactioning;

namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// Lists the browsable properties of <see cref="SelectedObject"/> (as <see cref="TypeDescriptor"/>
    /// gives them, so an object's own descriptors are honoured), each shown by the inline template of
    /// the editor its <see cref="Metadata.PropertyEditorAttribute"/> names, or by a text box.
    /// </summary>
    public partial class PropertyGrid : UserControl
    {
        private static readonly Attribute[] browsableOnly = { BrowsableAttribute.Yes };

        private object selectedObject;
        private List<PropertyItem> properties = new List<PropertyItem>();

        public PropertyGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The object whose properties are shown; null shows none.
        /// </summary>
        public object SelectedObject
        {
            get => selectedObject;
            set
            {
                selectedObject = value;
                DoReload(false);
            }
        }

        /// <summary>
        /// The rows of the grid, one per property of the selected object.
        /// </summary>
        public IEnumerable<PropertyItem> Properties => properties;

        /// <summary>
        /// Groups each value written by the grid into one transaction; may be null.
        /// </summary>
        public ITransactionManager TransactionManager { get; set; }

        /// <summary>
        /// Asked for the validation messages of the selected object after it is shown and when the
        /// selected row changes. Null leaves the marks as they are; a list replaces them.
        /// </summary>
        public event Func<object, IEnumerable<ValidationOutcome>> ValidateSelection;

        /// <summary>
        /// Builds the rows again from the selected object.
        /// </summary>
        /// <param name="keepSelection">Selects again the row of the property that was selected.</param>
        public void DoReload(bool keepSelection)
        {
            // Property changes may be reported from worker threads; the rows are built on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => DoReload(keepSelection)));
                return;
            }

            var selectedName = (propertyList.SelectedItem as PropertyItem)?.PropertyName;

            properties = selectedObject == null
                ? new List<PropertyItem>()
                : TypeDescriptor.GetProperties(selectedObject, browsableOnly)
                    .Cast<PropertyDescriptor>()
                    .Select(descriptor => new PropertyItem(this, selectedObject, descriptor))
                    .ToList();
            propertyList.ItemsSource = properties;

            if (keepSelection && selectedName != null)
            {
                propertyList.SelectedItem = properties.FirstOrDefault(p => p.PropertyName == selectedName);
            }

            // Deferred, so that a caller that sets the object and then refreshes its validation
            // records is asked after that refresh.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ApplyValidation));
        }

        internal void SelectAllText(PropertyItem property)
        {
            if (propertyList.ItemContainerGenerator.ContainerFromItem(property) is DependencyObject container
                && FindTextBox(container) is TextBox textBox)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private static TextBox FindTextBox(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is TextBox textBox)
                    return textBox;

                var found = FindTextBox(child);
                if (found != null)
                    return found;
            }

            return null;
        }

        private void PropertyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyValidation();
        }

        private void ApplyValidation()
        {
            var outcomes = ValidateSelection?.Invoke(selectedObject)?.ToList();
            if (outcomes == null)
                return;

            foreach (var property in properties)
            {
                property.Validation = outcomes.FirstOrDefault(o => o.PropertyName == property.PropertyName);
            }
        }
    }
}
