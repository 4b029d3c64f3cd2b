using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.IxnoTo.UI.Editors.Debug.CompexTypeEditor.Models;

namespace Lanmeno.IxnoTo.UI.Controls.DebugValueControl
{
    /// <summary>
    /// The values of the parameters a debugged process is started with. They are filled in while
    /// debugging a process and read when the user starts it.
    /// </summary>
    internal sealed class DebugValueControl : UserControl
    {
        private readonly ItemsControl values = new();

        public DebugValueControl(MainViewController controller)
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(DebugValueViewModel.Name)) { Mode = BindingMode.OneWay });
            name.SetValue(WidthProperty, 150.0);
            row.AppendChild(name);
            var value = new FrameworkElementFactory(typeof(TextBox));
            value.SetBinding(TextBox.TextProperty, new Binding(nameof(DebugValueViewModel.Value)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            value.SetValue(MinWidthProperty, 200.0);
            row.AppendChild(value);
            values.ItemTemplate = new DataTemplate { VisualTree = row };
            Content = new ScrollViewer { Content = values };

            // A process is debugged with values for its parameters; a service has none.
            controller.ComponentDebugController.DebugModeEntered += args =>
                values.ItemsSource = args.IsDebuggingProcess && args.DebuggedItem.DomainItem is Domain.ProcessBase { Parameters: { } parameters }
                    ? parameters.GetProperties().Select(p => new ComplexTypeValueViewModel(p, null)).ToList()
                    : null;
            controller.ComponentDebugController.DebugModeExited += () => values.ItemsSource = null;
        }

        /// <summary>
        /// The entered values by parameter id, converted to the parameters' types.
        /// </summary>
        public IReadOnlyDictionary<string, object> GetDebugValues()
        {
            return (values.ItemsSource as IEnumerable<DebugValueViewModel> ?? [])
                .ToDictionary(v => v.DataType.Id, v => v.DataType.TypeReference.ConvertValueToType(v.Name, v.Value));
        }
    }
}
