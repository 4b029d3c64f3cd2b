// Stand-in for AvalonDock.Layout.LayoutContent, LayoutDocument, LayoutAnchorable and
// AnchorableShowStrategy (AvalonDock, not served here): a pane of the layout, a document or a tool
// window, with its title, content and the activate, close, show, hide and dock behaviour the designer
// calls.

using System;
using System.ComponentModel;
using System.Linq;

namespace AvalonDock.Layout
{
    public abstract class LayoutContent : LayoutElement
    {
        private string title;
        private object toolTip;
        private object content;

        public event EventHandler IsActiveChanged;

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler Closed;

        public string ContentId { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(nameof(Title)); }
        }

        public object ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; RaisePropertyChanged(nameof(ToolTip)); }
        }

        public object Content
        {
            get { return content; }
            set { content = value; RaisePropertyChanged(nameof(Content)); }
        }

        public bool CanClose { get; set; } = true;

        /// <summary>
        /// Whether this is the active content of its layout. Setting it true makes it the active one.
        /// </summary>
        public bool IsActive
        {
            get { return Root != null && Root.ActiveContent == this; }

            set
            {
                var root = Root;
                if (root == null)
                {
                    return;
                }

                if (value)
                {
                    root.ActiveContent = this;
                }
                else if (root.ActiveContent == this)
                {
                    root.ActiveContent = null;
                }
            }
        }

        /// <summary>
        /// Closes the content: it leaves the layout unless a Closing handler cancels.
        /// </summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }

            var root = Root;
            if (IsActive)
            {
                root.ActiveContent = null;
            }

            (Parent as LayoutGroup)?.Children.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);

            if (this is LayoutDocument)
            {
                root?.Manager?.RaiseDocumentClosed(this);
            }
        }

        internal void RaiseIsActiveChanged()
        {
            RaisePropertyChanged(nameof(IsActive));
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The side a tool window is docked to.
    /// </summary>
    public enum AnchorableShowStrategy
    {
        Left,
        Right,
        Bottom
    }

    /// <summary>
    /// A document pane content.
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
    }

    /// <summary>
    /// A tool window, which can be hidden and shown again without leaving the layout.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        private bool isHidden;

        public event EventHandler IsVisibleChanged;

        public bool CanHide { get; set; } = true;

        public double AutoHideWidth { get; set; }

        public double AutoHideHeight { get; set; }

        public double AutoHideMinWidth { get; set; }

        public double AutoHideMinHeight { get; set; }

        /// <summary>
        /// Whether the tool window is in a layout and not hidden.
        /// </summary>
        public bool IsVisible => !isHidden && Parent != null;

        /// <summary>
        /// Docks the tool window in the manager's layout, in the pane of the given side (made when missing).
        /// </summary>
        public void AddToLayout(DockingManager manager, AnchorableShowStrategy strategy)
        {
            var root = manager.Layout;
            var group = root.Descendents().OfType<LayoutAnchorablePaneGroup>().FirstOrDefault(g => g.Side == strategy);
            if (group == null)
            {
                group = new LayoutAnchorablePaneGroup { Side = strategy };
                group.Children.Add(new LayoutAnchorablePane());
                root.Children.Add(group);
            }

            var pane = group.Descendents().OfType<LayoutAnchorablePane>().First();
            pane.Children.Add(this);
        }

        public void Show()
        {
            SetHidden(false);
        }

        /// <summary>
        /// Hides the tool window; it stays in the layout so that Show brings it back in its place.
        /// No handler can cancel hiding here, so <paramref name="cancelable"/> changes nothing.
        /// </summary>
        public void Hide(bool cancelable = true)
        {
            if (IsActive)
            {
                IsActive = false;
            }

            SetHidden(true);
        }

        private void SetHidden(bool hidden)
        {
            if (isHidden == hidden)
            {
                return;
            }

            isHidden = hidden;
            RaisePropertyChanged(nameof(IsVisible));
            IsVisibleChanged?.Invoke(this, EventArgs.Empty);
            NotifyLayoutUpdated();
        }
    }
}
