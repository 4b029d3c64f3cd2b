using System;
using System.ComponentModel;
using System.Windows;
using Lanmeno.Wpf.PropertyGrid.Metadata;
using Lanmeno.Wpf.PropertyGrid.PropertyEditing;

namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// A row of the property grid: one property of the selected object, read and written through
    /// its <see cref="PropertyDescriptor"/>.
    /// </summary>
    public class PropertyItem : PropertyEntry, INotifyPropertyChanged
    {
        private readonly PropertyItemValue propertyValue;
        private ValidationOutcome validation;

        internal PropertyItem(PropertyGrid owner, object component, PropertyDescriptor descriptor)
        {
            Owner = owner;
            Component = component;
            Descriptor = descriptor;
            propertyValue = new PropertyItemValue(this);

            // The editor named on the property (or on its type) supplies the row's template; a
            // property without one is shown in the grid's default text box.
            if (descriptor.Attributes[typeof(PropertyEditorAttribute)] is PropertyEditorAttribute editorAttribute)
            {
                InlineTemplate = ((Editor)Activator.CreateInstance(editorAttribute.EditorType)).InlineTemplate;
            }
        }

        internal PropertyGrid Owner { get; }

        internal PropertyDescriptor Descriptor { get; }

        /// <summary>
        /// The object whose property this is.
        /// </summary>
        public object Component { get; }

        public override string PropertyName => Descriptor.Name;

        public override string DisplayName => Descriptor.DisplayName;

        public override PropertyItemValue PropertyValue => propertyValue;

        /// <summary>
        /// The converter between the value and its text.
        /// </summary>
        public TypeConverter Converter => Descriptor.Converter;

        public bool IsReadOnly => Descriptor.IsReadOnly;

        /// <summary>
        /// The template of the property's editor, or null for the default text box.
        /// </summary>
        public DataTemplate InlineTemplate { get; }

        /// <summary>
        /// The validation message shown beside the property, or null.
        /// </summary>
        public ValidationOutcome Validation
        {
            get => validation;
            internal set
            {
                validation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Validation)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
