using System.Windows;
using System.Windows.Controls;
using Lanmeno.IxnoTo.UI.Controls.WelcomePageControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the welcome page.
    /// </summary>
    internal class WelcomePageControlDockContent : ADocumentContent
    {
        internal const string WelcomePageIdentifier = "Welcome Page";

        /// <summary>
        /// A constant tag identifies the welcome tab among documents.
        /// </summary>
        public override object Tag => WelcomePageIdentifier;

        public WelcomePageControlDockContent(MainViewController mainViewController) : base(mainViewController)
        {
            var welcomePageControl = new WelcomePageControl(mainViewController);
            var border = new Border
            {
                // Make padding consistent with padding of properties and other tabs
                Padding = new Thickness(5.0)
            };
            // The control sits inside a padded border, so Content is the border, not the control.
            border.Child = welcomePageControl;
            var title = "Welcome";
            Title = title;
            ToolTip = title;
            Content = border;
        }

        /// <summary>
        /// Always false. The setter ignores assignments, so the base setter never runs and no
        /// PropertyChanged is raised.
        /// </summary>
        public override bool IsItemInSolutionExplorerSelected
        {
            set
            {
                // do nothing, solution should not have an observable property, so it does not bind
            }
            get
            {
                return false;
            }
        }
    }
}
