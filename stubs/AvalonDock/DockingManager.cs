// Stand-in for AvalonDock.DockingManager (AvalonDock, not served here): the control that shows a
// layout. It shows every visible tool window as a tab, on the left or (docked to the bottom) below
// the documents, and every document as a tab on the right; the selected tab is the active content. Nothing floats and nothing auto-hides.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        private readonly TabControl toolTabs = new TabControl();
        private readonly TabControl bottomTabs = new TabControl();
        private readonly TabControl documentTabs = new TabControl();
        private readonly Dictionary<LayoutContent, TabItem> tabs = new Dictionary<LayoutContent, TabItem>();
        private LayoutRoot layout;
        private bool updatingTabs;

        public DockingManager()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300.0) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(200.0) });
            var splitter = new GridSplitter { Width = 5.0, HorizontalAlignment = HorizontalAlignment.Stretch };
            var bottomSplitter = new GridSplitter { Height = 5.0, HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(splitter, 1);
            Grid.SetRowSpan(toolTabs, 3);
            Grid.SetRowSpan(splitter, 3);
            Grid.SetColumn(documentTabs, 2);
            Grid.SetColumn(bottomSplitter, 2);
            Grid.SetRow(bottomSplitter, 1);
            Grid.SetColumn(bottomTabs, 2);
            Grid.SetRow(bottomTabs, 2);
            grid.Children.Add(toolTabs);
            grid.Children.Add(splitter);
            grid.Children.Add(documentTabs);
            grid.Children.Add(bottomSplitter);
            grid.Children.Add(bottomTabs);
            Content = grid;

            toolTabs.SelectionChanged += Tabs_SelectionChanged;
            bottomTabs.SelectionChanged += Tabs_SelectionChanged;
            documentTabs.SelectionChanged += Tabs_SelectionChanged;

            Layout = new LayoutRoot();
        }

        /// <summary>
        /// Raised when a document has been closed.
        /// </summary>
        public event EventHandler DocumentClosed;

        /// <summary>
        /// Raised when another layout has been set.
        /// </summary>
        public event EventHandler LayoutChanged;

        /// <summary>
        /// The layout shown.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return layout; }

            set
            {
                if (layout != null)
                {
                    layout.Updated -= Layout_Updated;
                    layout.PropertyChanged -= Layout_PropertyChanged;
                    layout.Manager = null;
                }

                layout = value;
                layout.Manager = this;
                layout.Updated += Layout_Updated;
                layout.PropertyChanged += Layout_PropertyChanged;
                UpdateTabs();
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The active content; setting a <see cref="LayoutContent"/> of the layout activates it.
        /// </summary>
        public object ActiveContent
        {
            get { return layout.ActiveContent; }

            set
            {
                if (value is LayoutContent content)
                {
                    content.IsActive = true;
                }
            }
        }

        /// <summary>
        /// The floating windows; always empty, since nothing floats here.
        /// </summary>
        public IEnumerable<LayoutDocumentFloatingWindowControl> FloatingWindows => Enumerable.Empty<LayoutDocumentFloatingWindowControl>();

        internal void RaiseDocumentClosed(LayoutContent document)
        {
            // This stub raises DocumentClosed with EventArgs.Empty and drops the closed document,
            // whereas AvalonDock's DocumentClosed passes it in DocumentClosedEventArgs.
            DocumentClosed?.Invoke(this, EventArgs.Empty);
        }

        private void Layout_Updated(object sender, EventArgs e)
        {
            UpdateTabs();
        }

        private void Layout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LayoutRoot.ActiveContent))
            {
                SelectActiveTab();
            }
        }

        /// <summary>
        /// Makes one tab per visible content of the layout, keeping the tabs that still have theirs.
        /// </summary>
        private void UpdateTabs()
        {
            updatingTabs = true;
            var shown = layout.Descendents().OfType<LayoutContent>()
                .Where(c => !(c is LayoutAnchorable anchorable) || anchorable.IsVisible)
                .ToList();

            foreach (var gone in tabs.Keys.Except(shown).ToList())
            {
                var tab = tabs[gone];
                BindingOperations.ClearAllBindings(tab);
                tab.Content = null;
                (tab.Parent as TabControl)?.Items.Remove(tab);
                tabs.Remove(gone);
            }

            foreach (var content in shown)
            {
                // In this stub a tool window docked to the right still goes to the left column,
                // whereas AvalonDock docks it on the right side of the documents.
                var target = !(content is LayoutAnchorable) || content.Parent is LayoutDocumentPane ? documentTabs
                    : content.FindParent<LayoutAnchorablePaneGroup>()?.Side == AnchorableShowStrategy.Bottom ? bottomTabs
                    : toolTabs;
                if (!tabs.TryGetValue(content, out var tab))
                {
                    tab = new TabItem { Tag = content };
                    tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(LayoutContent.Title)) { Source = content });
                    tab.SetBinding(ToolTipProperty, new Binding(nameof(LayoutContent.ToolTip)) { Source = content });
                    tab.SetBinding(ContentProperty, new Binding(nameof(LayoutContent.Content)) { Source = content });
                    tabs.Add(content, tab);
                }

                if (tab.Parent != target)
                {
                    (tab.Parent as TabControl)?.Items.Remove(tab);
                    target.Items.Add(tab);
                }
            }

            updatingTabs = false;
            SelectActiveTab();
        }

        private void SelectActiveTab()
        {
            if (layout.ActiveContent != null && tabs.TryGetValue(layout.ActiveContent, out var tab))
            {
                tab.IsSelected = true;
            }
        }

        private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the tabs' own contents bubble up here too: only the tab controls count.
            if (updatingTabs || e.OriginalSource != sender)
            {
                return;
            }

            if (((TabControl)sender).SelectedItem is TabItem { Tag: LayoutContent content })
            {
                content.IsActive = true;
            }
        }
    }
}
