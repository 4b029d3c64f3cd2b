using System;
using System.Linq;
using AvalonDock.Layout;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// Base class for all content that appears in the AvalonDock.DockManager document area.
    /// </summary>
    internal abstract class ADocumentContent : LayoutDocument
    {
        // Reference to main view controller
        protected MainViewController mainViewController;

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        private bool isItemInSolutionExplorerSelected = false;
        /// <summary>
        /// Always true for documents.
        /// </summary>
        public bool IsDocumentTab => true;
        public virtual bool IsItemInSolutionExplorerSelected
        {
            get
            {
                return isItemInSolutionExplorerSelected;
            }

            set
            {
                if (isItemInSolutionExplorerSelected == value)
                {
                    return;
                }

                isItemInSolutionExplorerSelected = value;
                RaisePropertyChanged(nameof(IsItemInSolutionExplorerSelected));
            }
        }
        public abstract object Tag { get; }

        /// <summary>
        /// Creates an instance of the ADocumentContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        protected ADocumentContent(MainViewController mainViewController)
        {
            this.mainViewController = mainViewController;

            // Handlers run in subscription order. On activation the tab selection flags are
            // cleared first, then the next handler marks this document in the solution explorer.
            this.IsActiveChanged += (sender, args) =>
            {
                if (IsActive)
                {
                    this.mainViewController.MainView.SetIsItemInSolutionExplorerSelectedToTabs(false);
                };
            };
            // The document is matched in the solution explorer by Title, so Title must stay in
            // step with the item name.
            this.IsActiveChanged += (sender, args) =>
            {
                if (IsActive)
                {
                    this.mainViewController.MainView.SetThisProcessIsSelectedInSolutionExplorer(Title);
                };
            };
        }

        /// <summary>
        /// Shows the object to the user.
        /// </summary>
        public void Show()
        {
            // Find the window that currently contains this document
            var window = mainViewController.MainView.GetDocumentWindows<ADocumentContent>()
                .FirstOrDefault(c => c.Equals(this));

            // If the document is currently hosted in a floating window, 
            // then we want to focus that window (if it's still open), and NOT
            // make the document active in case the user happens to have one in 
            // this window open.
            if (window != null && window.FindParent<LayoutDocumentFloatingWindow>() != null)
            {
                // Try to find the floating doc window that contains the window we found
                var floatingDocWindow = mainViewController.MainView.DockManager.FloatingWindows
                        .OfType<AvalonDock.Controls.LayoutDocumentFloatingWindowControl>()
                        .FirstOrDefault(w => (bool)(w.Model as LayoutDocumentFloatingWindow)?
                            .Descendents().OfType<LayoutDocument>().Contains(this));

                // If we have one, then focus it
                if (floatingDocWindow != null)
                {
                    // A document hosted in a floating window only has that window focused. The
                    // return skips setting ActiveContent, so no other document becomes active.
                    floatingDocWindow.Activate();
                    return;
                }
            }

            // If the document wasn't found (e.g. it was closed after we found the window), 
            // add the document to the main document pane and show it.
            if (window == null)
            {
                // The document is not in any window, so it goes into the first document pane.
                // First() throws if the layout has no LayoutDocumentPane.
                mainViewController.MainView.DockManager.Layout.Descendents()
                    .OfType<LayoutDocumentPane>()
                    .First()
                    .Children.Add(this);
            }

            // Make sure the document is the active item in its pane
            mainViewController.MainView.DockManager.ActiveContent = this;
            // Both the manager's ActiveContent and the document's IsActive are set, so
            // IsActiveChanged handlers fire for this document.
            IsActive = true;
        }
    }
}
