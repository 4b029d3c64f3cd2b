using System.ComponentModel;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.Api.Controls.DesignerPropertyControl
{
    /// <summary>
    /// View model for the control.
    /// </summary>
    internal class ControlViewModel : INotifyPropertyChanged
    {
        private PropertyItemValue propertyItemValue;
        /// <summary>
        /// The PropertyItemValue to be used for this view and its options.
        /// </summary>
        public PropertyItemValue PropertyItemValue
        {
            get { return propertyItemValue; }
            set 
            {
                propertyItemValue = value;
                // The value may be null. Any property change on the item re-raises
                // IsValueNull, because the wrapped value may have changed.
                if (propertyItemValue != null)
                    propertyItemValue.PropertyChanged += (_, _) => NotifyPropertyChanged(nameof(IsValueNull));
                NotifyPropertyChanged(nameof(IsValueNull));
            }
        }

        /// <summary>
        /// A computed property that determines if the value being handled is null or not.
        /// </summary>
        public bool IsValueNull
        {
            get
            {
                // True only when the item's value is an IDesignerProperty whose own Value is null.
                // A null item or any other value type gives false.
                return PropertyItemValue?.Value is IDesignerProperty prop && prop.Value == null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string parameterName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parameterName));
        }
    }
}
