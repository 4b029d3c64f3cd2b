using System.Windows;
using Lanmeno.IxnoTo.UI.Windows.EmptyEventAnimation;

namespace Lanmeno.IxnoTo.UI.Helpers
{
    /// <summary>
    /// Points the user at the packages window when a solution opens, until the user has opened it
    /// once (BeltaroUICommands.ExecutePackages turns the hint off).
    /// </summary>
    internal static class AddPluginsAnimation
    {
        public static void Initialise(MainViewController controller)
        {
            controller.UIController.SolutionOpened += path =>
                AnimationPopupHandler.OpenAnimation(controller.IsAddPluginsAnimationEnabled, owner => new Window
                {
                    Owner = owner,
                    Title = "Add plugins",
                    Content = new System.Windows.Controls.TextBlock { Text = "Add plugins to your solution from Solution > Packages.", Margin = new Thickness(20) },
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                });
        }
    }
}
