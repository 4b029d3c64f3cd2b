using System;
using System.Windows.Controls;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Editors
{
    /// <summary>
    /// Interaction logic for DefaultInlineEditor.xaml.
    /// </summary>
    public partial class DefaultInlineEditor : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultInlineEditor"/> class.
        /// </summary>
        public DefaultInlineEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the <see cref="PropertyItemValue"/> instance that holds the information for the current property.
        /// </summary>
        /// <value>The <see cref="PropertyItemValue"/> instance that holds the information for the current property.</value>
        public PropertyItemValue PropertyItemValue 
        { 
            // Throws when the control is not bound to a PropertyItemValue, so misuse fails at
            // first access and not with a null.
            get
            {
                if (DataContext is PropertyItemValue propertyValue)
                    return propertyValue;

                throw new Exception("DataContext must be of type PropertyValue.");
            }
        }
    }
}
