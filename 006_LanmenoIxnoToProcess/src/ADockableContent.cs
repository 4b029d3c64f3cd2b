using System;
using System.ComponentModel;
using AvalonDock.Layout;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// Base class for all content that appears in the AvalonDock.DockManager area's.
    /// </summary>
    internal abstract class ADockableContent
    {
        // Reference to main view controller
        protected MainViewController mainViewController;

        /// <summary>
        /// Raised when <c>IsVisible</c> changes.
        /// </summary>
        public event EventHandler IsVisibleChanged;

        /// <summary>
        /// The ID of this content.
        /// </summary>
        public abstract string ContentId { get; }
        /// <summary>
        /// The default dock side, which is used if the dock doens't exist.
        /// </summary>
        protected abstract Layout.DockingLayout.DockSide DefaultDockSide { get; }

        /// <summary>
        /// Initialise the anchor element.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        protected abstract void Init(ref LayoutAnchorable anchor);

        /// <summary>
        /// Creates an instance of the ADockableContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        protected ADockableContent(MainViewController mainViewController)
        {
            // Each instance listens for layout changes so it can re-attach its content and
            // handlers when the DockManager layout is replaced.
            this.mainViewController = mainViewController;

            // Subscribe to the DockManager layout changed event
            mainViewController.MainView.DockManager.LayoutChanged += DockManager_LayoutChanged;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                LayoutAnchorable anchor = GetAnchor();
                // Only an anchor that exists and is not visible counts as hidden. With no anchor
                // in the layout this returns false.
                return (anchor != null && anchor.IsVisible == false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="ADockableContent"/> is active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                LayoutAnchorable anchor = GetAnchor();
                // False when the layout has no anchor for this ContentId. The setter below then
                // does nothing.
                return (anchor != null && anchor.IsActive);
            }

            set
            {
                LayoutAnchorable anchor = GetAnchor();

                if (anchor != null)
                {
                    anchor.IsActive = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                LayoutAnchorable anchor = GetAnchor();

                if (anchor != null)
                {
                    return anchor.Title;
                }

                // Null means no anchor with this ContentId is in the current layout.
                return null;
            }

            set
            {
                LayoutAnchorable anchor = GetAnchor();

                if (anchor != null)
                {
                    anchor.Title = value;
                }
            }
        }

        /// <summary>
        /// Creates a dockable window.
        /// </summary>
        /// <returns>The created <see cref="LayoutAnchorable"/>.</returns>
        public LayoutAnchorable CreateAnchor()
        {
            // ContentId is set before Init and before docking, because GetAnchor finds the anchor
            // by this id later.
            var anchor = new LayoutAnchorable
            {
                // Set content ID
                ContentId = ContentId
            };

            // Initialise the anchor
            Init(ref anchor);

            // Subscribe to some useful events
            anchor.Closing += anchor_Closing;
            anchor.IsVisibleChanged += anchor_IsVisibleChanged;
            // The lambda captures this anchor. When this tool window becomes active, the solution
            // explorer selection flag is cleared on the tabs.
            anchor.IsActiveChanged += (sender, args) =>
            {
                if (anchor.IsActive)
                {
                    mainViewController.MainView.SetIsItemInSolutionExplorerSelectedToTabs(false);
                };
            };

            return anchor;
        }

        /// <summary>
        /// Shows the object to the user.
        /// </summary>
        public void Show()
        {
            // The anchor is created and docked at DefaultDockSide only when the current layout has
            // none for this ContentId. Otherwise the existing one is re-shown where it is.
            LayoutAnchorable anchorable = GetAnchor();

            // If the anchor doesn't exist
            if (anchorable == null)
            {
                // Add the anchorable to its default position
                anchorable = AddAnchor();
            }

            // Show the anchorable
            anchorable.Show();
        }

        /// <summary>
        /// Hides the object from view.
        /// </summary>
        public void Hide()
        {
            LayoutAnchorable anchor = GetAnchor();

            if (anchor != null)
            {
                // Hide the anchor
                anchor.Hide(true);
            }
        }

        /// <summary>
        /// Handles the Closing event of the anchor control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void anchor_Closing(object sender, CancelEventArgs e)
        {
            // This handler is only attached to LayoutAnchorable.Closing, so the sender is the
            // anchorable itself.
            LayoutAnchorable anchor = sender as LayoutAnchorable;

            // If the anchor is actually a document (remember, LayoutAnchorable is pretty flexible!)
            if (anchor.Parent is LayoutDocumentPane)
            {
                // Just cancel the closing and hide instead
                anchor.Hide(true);
                // Cancelling keeps the anchorable in the layout, so GetAnchor still finds it and
                // Show can bring it back.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Handles the DockManagerLayoutChanged event of the mainViewController.DockManager control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DockManager_LayoutChanged(object sender, EventArgs e)
        {
            // Find the anchor (if it exists)
            LayoutAnchorable anchor = GetAnchor();

            // If it doesn't exist, we have probably restored an AvalonDock state that 
            // didn't include (or didn't know about) this type of dockable window.
            if (anchor != null)
            {
                // Update the anchor
                Init(ref anchor);

                // Subscribe to some useful events
                anchor.Closing += anchor_Closing;
                anchor.IsVisibleChanged += anchor_IsVisibleChanged;
                // An anchor found after a layout change may come from a restored layout that has
                // no content or handlers until Init runs here. The call below runs even when the
                // anchor is null, and SetAutoHideSize returns early in that case.
                anchor.IsActiveChanged += (senderForActive, args) =>
                {
                    if (anchor.IsActive)
                    {
                        mainViewController.MainView.SetIsItemInSolutionExplorerSelectedToTabs(false);
                    };
                };
            }

            // Update the visuals of the dock in-case the anchor is now different
            anchor_IsVisibleChanged(anchor, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the anchor element for this object.
        /// </summary>
        /// <returns>The <see cref="LayoutAnchorable"/>, or null if not found.</returns>
        private LayoutAnchorable GetAnchor()
        {
            // Lookup is by ContentId only. It returns null when the current layout holds no anchor
            // with that id.
            return mainViewController.DockingLayout.GetAnchor(ContentId);
        }

        /// <summary>
        /// Adds the anchor element for this object (and positions it according to the default dock side).
        /// </summary>
        /// <returns>The <see cref="LayoutAnchorable"/> that was created.</returns>
        private LayoutAnchorable AddAnchor()
        {
            // The ContentId, Init and the handlers are set up in CreateAnchor before DockAnchor
            // places the anchor at DefaultDockSide.
            LayoutAnchorable anchor = CreateAnchor();

            // Dock the anchor using the default position
            mainViewController.DockingLayout.DockAnchor(anchor, DefaultDockSide);

            return anchor;
        }

        /// <summary>
        /// Handles the IsVisibleChanged event of the anchor control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void anchor_IsVisibleChanged(object sender, EventArgs e)
        {
            // Raise the event
            IsVisibleChanged?.Invoke(this, e);

               // Set the anchor to the size we remembered it to last time
            SetAutoHideSize(sender as LayoutAnchorable);
        }

        /// <summary>
        /// Sets the anchor to the size we remembered it to last time.
        /// </summary>
        /// <param name="anchor">The <see cref="LayoutAnchorable"/> that was created.</param>
        private void SetAutoHideSize(LayoutAnchorable anchor)
        {
            // Guard against null anchor and not visible case
            if (anchor == null || !anchor.IsVisible)
            {
                // Reached for the null anchor passed from DockManager_LayoutChanged, and for
                // anchors that were just hidden.
                return;
            }

            // Get the parent group
            LayoutAnchorablePaneGroup parent = anchor?.FindParent<LayoutAnchorablePaneGroup>();
            // Without an enclosing pane group there is no dock size to copy.
            if (parent == null)
            {
                return;
            }

            // Set auto-hide height/width and min heights/widths
            if (parent.DockHeight.IsAbsolute)
            {
                // Only absolute lengths are copied. A DockHeight of 200 pixels gives
                // AutoHideHeight 200, while a star or auto height leaves AutoHideHeight unchanged.
                anchor.AutoHideHeight = parent.DockHeight.Value;
            }

            if (parent.DockWidth.IsAbsolute)
            {
                anchor.AutoHideWidth = parent.DockWidth.Value;
            }

            // Minimum sizes are copied whatever the unit of the dock size.
            anchor.AutoHideMinWidth = parent.DockMinWidth;
            anchor.AutoHideMinHeight = parent.DockMinHeight;
        }
    }
}
