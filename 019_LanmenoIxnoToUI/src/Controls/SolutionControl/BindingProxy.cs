/*
 * Stores one arbitrary object in the Data dependency property of a Freezable, so a binding can set
 * Data and other bindings can read it back through the proxy.
 */
using System.Windows;

namespace Lanmeno.IxnoTo.UI.Controls.SolutionControl
{
    public class BindingProxy :
        Freezable
    {
        #region Dependency Properties
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
        #endregion

        #region Public Properties
        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Freezable requires this override to create new instances when it is copied; returning a
        /// new BindingProxy keeps any copy the same type.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new BindingProxy();
        #endregion
    }
}
