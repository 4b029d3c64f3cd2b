using System;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;

namespace Lanmeno.Beltaro.Sdk.UI.Controls
{
    /// <summary>
    /// Lets the user enter or pick a value available at run time. The view comes from the
    /// designer through <see cref="Initialize"/>, made for this control's
    /// <see cref="DesignerContext"/>.
    /// </summary>
    public class RuntimeValueSelector : ContentControl
    {
        public static readonly DependencyProperty DesignerContextProperty =
            DependencyProperty.Register(nameof(DesignerContext), typeof(IDesignerContext), typeof(RuntimeValueSelector), new FrameworkPropertyMetadata(null, OnDesignerContextChanged));

        /// <summary>
        /// Set by the designer: makes the view for a designer context. When several handlers are
        /// attached, the view of the last one is shown.
        /// </summary>
        public static event Func<IDesignerContext, UIElement> Initialize;

        /// <summary>
        /// The context of the plugin designer this selector belongs to; setting it makes the view.
        /// </summary>
        public IDesignerContext DesignerContext
        {
            get => (IDesignerContext)GetValue(DesignerContextProperty);
            set => SetValue(DesignerContextProperty, value);
        }

        private static void OnDesignerContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RuntimeValueSelector)d).Content = Initialize?.Invoke((IDesignerContext)e.NewValue);
        }
    }
}
