/*
 * Lets XAML size GridView columns proportionally. The column-level attached properties (width
 * text, minimum width, stretch flag, gripper flag) and the list-level Enabled flag each copy their
 * value into a behavior object. That object is created on first use and stored on the element in
 * another attached property. The list-level ResizeBehavior, for a ListView or a TreeListView,
 * splits the width left after fixed columns, the scrollbar and a margin among star columns by
 * their multipliers. It recomputes on Loaded and after width changes, debounced by a one-shot
 * timer whose callback posts back to the UI thread, while header drags and scroll changes hand
 * surplus or shortfall to the next column marked to stretch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lanmeno.IxnoTo.Api.Controls.TreeListView;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// <code>
    ///     &lt;Setter Property="local:GridViewColumnResize.Width" Value="60"/&gt;
    ///     &lt;Setter Property="local:GridViewColumnResize.Width" Value="*2"/&gt;
    ///     &lt;Setter Property="local:GridViewColumnResize.MinWidth" Value="60"/&gt;
    ///     &lt;Setter Property="local:GridViewColumnResize.Stretch" Value="True" /&gt;
    ///     &lt;Setter Property="local:GridViewColumnResize.Enabled" Value="True"/&gt;
    /// </code>
    /// </summary>
    public static class GridViewColumnResize
    {
        public static string GetWidth(DependencyObject obj)
        {
            return (string)obj.GetValue(WidthProperty);
        }

        public static void SetWidth(DependencyObject obj, string value)
        {
            obj.SetValue(WidthProperty, value);
        }


        public static double GetMinWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(MinWidthProperty);
        }

        public static void SetMinWidth(DependencyObject obj, double value)
        {
            obj.SetValue(MinWidthProperty, value);
        }


        public static bool GetStretch(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchProperty);
        }

        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }


        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        public static bool GetDisableGripper(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisableGripperProperty);
        }

        public static void SetDisableGripper(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableGripperProperty, value);
        }

        /// <summary>
        /// Holds the column's width text. A plain non-negative number gives a fixed width, and a
        /// number followed by '*' gives a proportional share. Anything else, including a negative
        /// number, counts as a share of 1.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.RegisterAttached("Width", typeof(string), typeof(GridViewColumnResize), new PropertyMetadata(OnSetWidthCallback));

        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.RegisterAttached("MinWidth", typeof(double), typeof(GridViewColumnResize), new PropertyMetadata(OnSetMinWidthCallback));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.RegisterAttached("StretchProperty", typeof(bool), typeof(GridViewColumnResize), new PropertyMetadata(OnSetStretchProperty));

        public static readonly DependencyProperty DisableGripperProperty =
            DependencyProperty.RegisterAttached("DisableGripper", typeof(bool), typeof(GridViewColumnResize), new PropertyMetadata(OnSetDisableGripperCallback));

        /// <summary>
        /// Holds the per-column behavior object that the column callbacks create. It is registered
        /// without metadata, so it has no change callback.
        /// </summary>
        public static readonly DependencyProperty GridViewColumnResizeBehaviorProperty =
            DependencyProperty.RegisterAttached("GridViewColumnResizeBehavior", typeof(GridViewColumnResizeBehavior), typeof(GridViewColumnResize), null);

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(GridViewColumnResize), new PropertyMetadata(OnSetEnabledCallback));

        /// <summary>
        /// Holds the per-list behavior. ListView and TreeListView use this same key with their own
        /// behavior subclasses.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviorProperty =
            DependencyProperty.RegisterAttached("ResizeBehaviorProperty", typeof(ResizeBehavior), typeof(GridViewColumnResize), null);

        /// <summary>
        /// Setting a column property only updates the cached behavior. The new value takes effect
        /// at the next Resize, which runs on Loaded or after the list's width changes.
        /// </summary>
        private static void OnSetWidthCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn gridViewColumn)
            {
                var behaviour = GetOrCreateBehavior(gridViewColumn);
                behaviour.Width = e.NewValue as string;
            }
            else
            {
                // On a target that is not a column, the value stays stored on the element but
                // nothing reads it; only a message on standard error records the mismatch.
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        private static void OnSetMinWidthCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn gridViewColumn)
            {
                var behaviour = GetOrCreateBehavior(gridViewColumn);
                behaviour.MinWidth = Convert.ToDouble(e.NewValue);
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        /// <summary>
        /// Enabled is the only property read from the list itself. Creating its behavior subscribes
        /// to Loaded and starts the timer, so the list begins resizing from here.
        /// </summary>
        private static void OnSetEnabledCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is ListView listView)
            {
                var behaviour = GetOrCreateBehavior(listView);
                behaviour.Enabled = (bool)e.NewValue;
            }
            else if (dependencyObject is TreeListView treeListView)
            {
                var behaviour = GetOrCreateBehavior(treeListView);
                behaviour.Enabled = (bool)e.NewValue;
            }
            else
            {
                Console.Error.WriteLine($"Unexpected type [{dependencyObject.GetType().Name}] found.");
            }
        }

        private static void OnSetDisableGripperCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if(dependencyObject is GridViewColumn gridViewColumn)
            {
                var behaviour = GetOrCreateBehavior(gridViewColumn);
                behaviour.GripperIsDisable = (bool)e.NewValue;
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        private static void OnSetStretchProperty(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn gridViewColumn)
            {
                var behavior = GetOrCreateBehavior(gridViewColumn);
                behavior.ShouldStretchOnResize = (bool)e.NewValue;
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        /// <summary>
        /// Caching the behavior on the element keeps one instance per control, and so one Loaded
        /// subscription and one timer, even if Enabled changes several times.
        /// </summary>
        private static ListViewResizeBehavior GetOrCreateBehavior(ListView element)
        {
            if (!(element.GetValue(ResizeBehaviorProperty) is ListViewResizeBehavior behavior))
            {
                behavior = new ListViewResizeBehavior(element);
                element.SetValue(ResizeBehaviorProperty, behavior);
            }

            return behavior;
        }
        
        private static TreeListViewResizeBehavior GetOrCreateBehavior(TreeListView element)
        {
            if (!(element.GetValue(ResizeBehaviorProperty) is TreeListViewResizeBehavior behavior))
            {
                behavior = new TreeListViewResizeBehavior(element);
                element.SetValue(ResizeBehaviorProperty, behavior);
            }

            return behavior;
        }

        private static GridViewColumnResizeBehavior GetOrCreateBehavior(GridViewColumn element)
        {
            if (!(element.GetValue(GridViewColumnResizeBehaviorProperty) is GridViewColumnResizeBehavior behavior))
            {
                behavior = new GridViewColumnResizeBehavior(element);
                element.SetValue(GridViewColumnResizeBehaviorProperty, behavior);
            }

            return behavior;
        }

        public class GridViewColumnResizeBehavior
        {
            private readonly GridViewColumn element;

            public GridViewColumnResizeBehavior(GridViewColumn element)
            {
                this.element = element;
                MinWidth = 0;
            }

            public string Width { get; set; }

            public double MinWidth { get; set; }
            
            public bool GripperIsDisable { get; set; }
            
            /// <summary>
            /// Negative numbers parse but are not static, so '-5' is treated as a one-share column.
            /// </summary>
            public bool IsStatic => StaticWidth >= 0;

            public double StaticWidth => double.TryParse(Width, out var value)
                    ? value
                    : -1;

            /// <summary>
            /// Multiplying by 100 only expresses the weights. Static columns contribute 0, so they
            /// never take part of the proportional space.
            /// </summary>
            public double Percentage => IsStatic ? 0 : Mulitplier * 100;

            public double Mulitplier
            {
                get
                {
                    // A null Width takes the default multiplier of 1.
                    if (Width == "*" || Width == "1*") // Only star, then the default width is 1*
                    {
                        return 1;

                    }
                    else if (Width != null && Width.EndsWith("*"))
                    {
                        // Parses the text before the trailing star, so '2*' gives 2 and '0.5*'
                        // gives 0.5. If that text is not a number, the fall-through return of 1
                        // applies.
                        if (double.TryParse(Width.Substring(0, Width.Length - 1), out double value))
                        {
                            return value;
                        }
                    }
                    else
                    {
                        return 1; // Percentage are based on existing size, so we need at least give it a size. 
                    }

                    return 1; // Default
                }
            }

            public bool ShouldStretchOnResize { get; set; }

            public void SetWidth(double allowedSpace, double totalPercentage)
            {
                if (IsStatic)
                {
                    element.Width = StaticWidth;
                }
                else
                {
                    // Example: 600 px of allowed space with columns '*' and '2*' gives percentages
                    // 100 and 200, a total of 300, and so widths of 200 and 400. Each width is
                    // raised to MinWidth if it is smaller.
                    var newWidth = allowedSpace * (Percentage / totalPercentage);
                    element.Width = Math.Max(newWidth, MinWidth);
                }
            }

            public void Resize(double newWidth)
            {
                element.Width = Math.Max(newWidth, MinWidth);
            }

            
        }
        
        public abstract class ResizeBehavior
        {
            /// <summary>
            /// A period of -1 makes the timer fire once per Change call rather than periodically.
            /// </summary>
            private const long RefreshTime = -1;
            /// <summary>
            /// Milliseconds to wait after a width change before resizing, letting the sizes settle.
            /// </summary>
            private const int Delay = 100;
            /// <summary>
            /// Pixels subtracted from the space handed to star columns, on top of the scrollbar
            /// width.
            /// </summary>
            private const int Margin = 15;

            protected readonly ItemsControl element;
            /// <summary>
            /// The difference between the control's width and its scroll viewport, measured in
            /// ScrollChanged. It stays 0 until the first qualifying scroll change.
            /// </summary>
            private double scrollBarWidth;
            private readonly System.Threading.Timer timer;

            protected abstract GridViewColumnCollection GetColumns();

            public ResizeBehavior(ItemsControl element)
            {
                this.element = element ?? throw new ArgumentNullException(nameof(element));
                this.element.Loaded += OnLoaded;

                // Timer for deffering resize, to give time to read window sizes correctly.
                timer = new System.Threading.Timer(_ =>
                {
                    // The timer fires on a thread-pool thread, so the work is posted to the
                    // application's dispatcher. With a due time of 0, the first run follows
                    // construction, and later runs follow each Change from OnSizeChanged.
                    // Re-adding SizeChanged here ends the debounce window that OnSizeChanged
                    // opened.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Resize();
                        this.element.SizeChanged += OnSizeChanged;
                    }));
                }, null, 0, RefreshTime);
            }

            public bool Enabled { get; set; }

            /// <summary>
            /// Example: an 800 px list with one static '100' column and a 17 px scrollbar leaves
            /// 800 − 100 − 17 − 15 = 668 px for the star columns.
            /// </summary>
            public double AllowedSpace => ActualWidth - GetAllocatedSpace(GetColumns()) - scrollBarWidth - Margin;

            private ScrollViewer ScrollViewer => element.FindChild<ScrollViewer>();

            private double ActualWidth => element.ActualWidth;

            /// <summary>
            /// Runs when a header's size changes, and for every column on scroll changes.
            /// extraSpaceFromThisColumn works out to the control width minus scrollbar, margin,
            /// this column's allocated space and the current widths of all other columns. In other
            /// words, it is the room this column could fill.
            /// </summary>
            private void OnColumnSizeChanged(GridViewColumn column, double newWidth)
            {
                var otherColumns = GetColumns().Where(c => c != column);

                var allowedWidthWithoutThisColumn = GetAllocatedSpace(otherColumns);
                var extraSpaceFromThisColumn = AllowedSpace + allowedWidthWithoutThisColumn - otherColumns.Sum(c => c.ActualWidth);

                // SkipWhile keeps the changed column itself, so that column is chosen when it is
                // marked to stretch; otherwise the first later column with Stretch is chosen. If
                // there is none, the new width is left as it is.
                var nextStaticResizableColumn = GetColumns()
                    .SkipWhile(c => c != column)
                    .FirstOrDefault(c => GridViewColumnResizeBehavior(c)?.ShouldStretchOnResize ?? false);

                if (nextStaticResizableColumn != null)
                {
                    var minWidth = GridViewColumnResizeBehavior(nextStaticResizableColumn)?.MinWidth ?? 0;
                    // How far the stretch column can shrink before it reaches its minimum.
                    var margin = nextStaticResizableColumn.ActualWidth - minWidth;

                    // Caps the changed column so the stretch column is not pushed below its
                    // minimum. For example, 300 px of room, a 150 px stretch column with minimum
                    // 50 and a drag to 450 give min(300 + 100, 450) = 400.
                    GridViewColumnResizeBehavior(column)?.Resize(Math.Min(extraSpaceFromThisColumn + margin, newWidth));
                    // The stretch column absorbs the difference between the room and the changed
                    // column's width, growing when that column shrinks and shrinking when it
                    // grows.
                    GridViewColumnResizeBehavior(nextStaticResizableColumn)?.Resize(nextStaticResizableColumn.ActualWidth - column.ActualWidth + extraSpaceFromThisColumn);
                }
            }

            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                Resize();

                // The scroll viewer, header thumbs and headers are searched for in the loaded
                // visual tree here. Headers or thumbs that appear later are not hooked by this
                // call.
                if (ScrollViewer != null)
                {
                    ScrollViewer.ScrollChanged += ScrollChanged;
                }

                element.SizeChanged += OnSizeChanged;

                SetupColumnGripper();
                SetupColumnSizeChangedEvents();
            }

            private void ScrollChanged(object sender, ScrollChangedEventArgs e)
            {
                if (e.ExtentWidthChange >= 0) // Only before the content width changes
                {
                    // Recomputed on each qualifying scroll change. Every column is then re-run
                    // through OnColumnSizeChanged at its current width, so a stretch column can
                    // give up or take back the scrollbar's space.
                    scrollBarWidth = element.ActualWidth - ScrollViewer.ViewportWidth;

                    foreach (var column in GetColumns())
                    {
                        OnColumnSizeChanged(column, column.ActualWidth);
                    }
                }
            }

            private void OnSizeChanged(object sender, SizeChangedEventArgs e)
            {
                if (e.WidthChanged)
                {
                    // Unsubscribing is what debounces: further width changes are ignored until the
                    // timer callback resubscribes, and Change restarts the 100 ms wait.
                    element.SizeChanged -= OnSizeChanged;
                    timer.Change(Delay, RefreshTime);
                }
            }

            private void Resize()
            {
                if (Enabled)
                {
                    if (ActualWidth == 0)
                    {
                        return; // Control not loaded yet.
                    }

                    // Only columns that carry a behavior are sized. Other columns keep their width
                    // and are counted through GetAllocatedSpace when AllowedSpace is computed.
                    var columns = GridViewColumnResizeBehaviors(GetColumns()).ToList();

                    var totalPercentage = columns.Sum(x => x.Percentage);

                    foreach (var column in columns)
                    {
                        column.SetWidth(AllowedSpace, totalPercentage);
                    }
                }
            }

            private void SetupColumnSizeChangedEvents()
            {
                // The last column is left out, so resizing it never redistributes space. With no
                // columns, Take receives -1 and yields nothing.
                foreach (var column in GetColumns().Take(GetColumns().Count - 1))
                {
                    // Only headers set as GridViewColumnHeader objects are hooked; a column whose
                    // Header is plain content is skipped.
                    if (column.Header is GridViewColumnHeader header)
                    {
                        header.SizeChanged += (s, a) =>
                            OnColumnSizeChanged(column, a.NewSize.Width);
                    }
                }
            }

            private void SetupColumnGripper()
            {
                var thumbs = element.FindChildren<Thumb>();
                foreach (var thumb in thumbs)
                {
                    var headerParent = thumb.FindParent<GridViewColumnHeader>();
                    if (headerParent?.Column != null)
                    {
                        if (GridViewColumnResizeBehavior(headerParent.Column)?.GripperIsDisable ?? false)
                        {
                            // Hidden rather than Collapsed keeps the thumb's layout space while
                            // stopping it from being shown or dragged.
                            thumb.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }

            protected static double GetAllocatedSpace(IEnumerable<GridViewColumn> gridViewColumns)
            {
                // Static columns with a behavior add their StaticWidth, columns with no behavior
                // add their ActualWidth, and star columns add nothing. For example, widths '100'
                // and '*' plus an unmanaged 50 px column total 150.
                return gridViewColumns.Aggregate(0.0, (allocated, column) =>
                {
                    if (column.GetValue(GridViewColumnResizeBehaviorProperty) is GridViewColumnResizeBehavior behavior)
                    {
                        if (behavior.IsStatic)
                        {
                            allocated += behavior.StaticWidth;
                        }
                    }
                    else
                    {
                        allocated += column.ActualWidth;
                    }

                    return allocated;
                });
            }

            protected static IEnumerable<GridViewColumnResizeBehavior> GridViewColumnResizeBehaviors(
                GridViewColumnCollection gridViewColumns)
            {
                foreach (var gridViewColumn in gridViewColumns)
                {
                    if (GridViewColumnResizeBehavior(gridViewColumn) != null)
                    {
                        yield return GridViewColumnResizeBehavior(gridViewColumn);
                    }
                }
            }

            protected static GridViewColumnResizeBehavior GridViewColumnResizeBehavior(GridViewColumn column)
            {
                return column.GetValue(GridViewColumnResizeBehaviorProperty) as GridViewColumnResizeBehavior;
            }
        }

        public class TreeListViewResizeBehavior : ResizeBehavior
        {
            public TreeListViewResizeBehavior(TreeListView element) : base(element)
            {
            }

            protected override GridViewColumnCollection GetColumns()
            {
                // Columns come from the first header row presenter in the tree. Until one exists,
                // an empty collection is returned, so callers see no columns.
                return element.FindChild<GridViewHeaderRowPresenter>()?.Columns ?? new GridViewColumnCollection();
            }
        }
        
        public class ListViewResizeBehavior : ResizeBehavior
        {
            public ListViewResizeBehavior(ListView element) : base(element)
            {
            }

            private ListView ListView => element as ListView;

            protected override GridViewColumnCollection GetColumns()
            {
                // Only a ListView whose View is a GridView has columns; any other view yields a
                // new empty collection.
                return ListView?.View is GridView gridView ? gridView.Columns : new GridViewColumnCollection();
            }
        }
    }
}
