/*
 * Hosts the update indicator view and exposes CutawayAreaColour as an attached brush property that
 * any element can carry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.Api.Controls.UpdateIndicatorControl;

/// <summary>
/// Interaction logic for UpdateIndicatorControl.xaml
/// </summary>
public partial class UpdateIndicatorControl : UserControl
{
    /// <summary>
    /// Registered without metadata, so the value is null until set; the static getter casts the
    /// stored value to SolidColorBrush.
    /// </summary>
    public static readonly DependencyProperty CutawayAreaColourProperty =
            DependencyProperty.RegisterAttached("CutawayAreaColour", typeof(SolidColorBrush), typeof(UpdateIndicatorControl));

    public UpdateIndicatorControl()
    {
        InitializeComponent();
    }

    public static SolidColorBrush GetCutawayAreaColour(DependencyObject obj) => (SolidColorBrush)obj.GetValue(CutawayAreaColourProperty);

    public static void SetCutawayAreaColour(DependencyObject obj, SolidColorBrush colour) => obj.SetValue(CutawayAreaColourProperty, colour);
}
