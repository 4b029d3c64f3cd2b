/*
 * Holds any object in its Data dependency property. As a Freezable it can sit in resources and
 * pass bound values where the visual tree's data context doesn't reach.
 */
namespace Lanmeno.IxnoTo.Process.Controls.SolutionControl
{
    using System.Windows;

    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get { return this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
