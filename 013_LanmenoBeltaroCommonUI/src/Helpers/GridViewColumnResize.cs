/*
 * Lays out GridView columns in a ListView or a tree-shaped TreeView so that they fill the
 * control's width. The column properties (Width, MinWidth, Stretch, DisableGripper) and the
 * control's Enabled property each create, on first set, a behavior object and store it in a second
 * attached property. Later sets reuse that object. The control's ResizeBehavior runs on Loaded and
 * again after width changes. Fixed-width columns keep their width, and star columns share the
 * space that is left in proportion to their multipliers. Resizing a column header moves the
 * difference into a stretchable column. Nothing is resized until Enabled is true and the control
 * has a non-zero width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lanmeno.Beltaro.Common.UI.Helpers
{
    public static class GridViewColumnResize
    {
        /// <summary>
        /// A plain number such as "120" gives a fixed width. "*" or "N*" gives a proportional
        /// share. Any other string, including null, fails the number parse and is treated like "*".
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached("Width", typeof(string), typeof(GridViewColumnResize), new PropertyMetadata(OnSetWidthCallback));

        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.RegisterAttached("MinWidth", typeof(double), typeof(GridViewColumnResize), new PropertyMetadata(OnSetMinWidthCallback));

        public static readonly DependencyProperty StretchProperty = DependencyProperty.RegisterAttached("StretchProperty", typeof(bool), typeof(GridViewColumnResize), new PropertyMetadata(OnSetStretchProperty));

        public static readonly DependencyProperty DisableGripperProperty = DependencyProperty.RegisterAttached("DisableGripper", typeof(bool), typeof(GridViewColumnResize), new PropertyMetadata(OnSetDisableGripperCallback));

        /// <summary>
        /// Has no metadata and no callback; it only stores the per-column behavior created by
        /// GetOrCreateBehavior.
        /// </summary>
        public static readonly DependencyProperty GridViewColumnResizeBehaviorProperty = DependencyProperty.RegisterAttached("GridViewColumnResizeBehavior", typeof(GridViewColumnResizeBehavior), typeof(GridViewColumnResize), null);

        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(GridViewColumnResize), new PropertyMetadata(OnSetEnabledCallback));

        /// <summary>
        /// Stores the per-control ListViewResizeBehavior or TreeViewResizeBehavior, so its event
        /// hooks and timer are created only once per control.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviorProperty = DependencyProperty.RegisterAttached("ResizeBehaviorProperty", typeof(ResizeBehavior), typeof(GridViewColumnResize), null);

        #region Dependency Property Methods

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
        /// Setting this on anything other than a GridViewColumn only writes a message to standard
        /// error. Nothing is thrown and no behavior is created.
        /// </summary>
        private static void OnSetWidthCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn)
            {
                GetOrCreateBehavior(dependencyObject as GridViewColumn).Width = e.NewValue as string;
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        private static void OnSetMinWidthCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn)
            {
                GetOrCreateBehavior(dependencyObject as GridViewColumn).MinWidth = Convert.ToDouble(e.NewValue);
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        /// <summary>
        /// ListView and TreeView get different behavior subclasses, because each finds its columns
        /// in a different place.
        /// </summary>
        private static void OnSetEnabledCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is ListView)
            {
                GetOrCreateBehavior(dependencyObject as ListView).Enabled = (bool)e.NewValue;
            }
            else if (dependencyObject is TreeView)
            {
                GetOrCreateBehavior(dependencyObject as TreeView).Enabled = (bool)e.NewValue;
            }
            else
            {
                Console.Error.WriteLine(String.Format("Unexpected type [{0}] found.", dependencyObject.GetType().Name));
            }
        }

        private static void OnSetDisableGripperCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn)
            {
                var behavior = GetOrCreateBehavior(dependencyObject as GridViewColumn);
                behavior.GripperIsDisable = (bool)e.NewValue;
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }

        private static void OnSetStretchProperty(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GridViewColumn)
            {
                GetOrCreateBehavior(dependencyObject as GridViewColumn).ShouldStretchOnResize = (bool)e.NewValue;
            }
            else
            {
                Console.Error.WriteLine("Error: Expected type GridViewColumn but found " + dependencyObject.GetType().Name);
            }
        }
      
        private static ListViewResizeBehavior GetOrCreateBehavior(ListView element)
        {
            // The lookup uses "as", so a missing value gives null and a new behavior is built.
            // Building it hooks Loaded and starts the timer.
            var behavior = element.GetValue(ResizeBehaviorProperty) as ListViewResizeBehavior;

            if (behavior == null)
            {
                behavior = new ListViewResizeBehavior(element);
                element.SetValue(ResizeBehaviorProperty, behavior);
            }

            return behavior;
        }

        private static TreeViewResizeBehavior GetOrCreateBehavior(TreeView element)
        {
            var behavior = element.GetValue(ResizeBehaviorProperty) as TreeViewResizeBehavior;

            if (behavior == null)
            {
                behavior = new TreeViewResizeBehavior(element);
                element.SetValue(ResizeBehaviorProperty, behavior);
            }

            return behavior;
        }

        private static GridViewColumnResizeBehavior GetOrCreateBehavior(GridViewColumn element)
        {
            var behavior = (GridViewColumnResizeBehavior)element.GetValue(GridViewColumnResizeBehaviorProperty);

            if (behavior == null)
            {
                behavior = new GridViewColumnResizeBehavior(element);
                element.SetValue(GridViewColumnResizeBehaviorProperty, behavior);
            }
            return behavior;
        }

        #endregion

        /// <summary>
        /// Holds the settings parsed from one column's attached properties, and applies widths to
        /// that column.
        /// </summary>
        public class GridViewColumnResizeBehavior
        {
            private readonly GridViewColumn element;

            public GridViewColumnResizeBehavior(GridViewColumn element)
            {
                this.element = element;
                // A minimum of 0 lets Math.Max in SetWidth and Resize pass any non-negative width
                // through unchanged.
                MinWidth = 0.0;
            }

            public string Width { get; set; }

            public double MinWidth { get; set; }

            public bool GripperIsDisable { get; set; }

            public bool IsStatic
            {
                // "0" counts as a fixed width of 0. A negative number such as "-5" parses to -5,
                // so it is not fixed, and Mulitplier then treats it as 1.
                get { return StaticWidth >= 0; }
            }

            public double StaticWidth
            {
                get
                {
                    double staticWidth;

                    // double.TryParse here uses the current culture, so the decimal separator
                    // follows the thread's culture.
                    if (!double.TryParse(this.Width, out staticWidth))
                    {
                        return -1;
                    }

                    return staticWidth;
                }
            }

            /// <summary>
            /// Fixed columns return 0, so they add nothing to the total in Resize. For example,
            /// "2*" gives 200 and "*" gives 100.
            /// </summary>
            public double Percentage
            {
                get
                {
                    if (IsStatic)
                    {
                        return 0;
                    }

                    return Mulitplier * 100;
                }
            }

            public double Mulitplier
            {
                get
                {
                    if (this.Width == "*" || Width == "1*")
                    {
                        return 1;
                    }

                    double multilplier;

                    // "2.5*" strips the trailing "*" and parses "2.5" to 2.5. "abc*" fails the
                    // parse and falls through to 1.
                    if (Width != null && Width.EndsWith("*") && double.TryParse(this.Width.Substring(0, Width.Length - 1), out multilplier))
                    {
                        return multilplier;
                    }

                    return 1;
                }
            }

            public bool ShouldStretchOnResize { get; set; }

            /// <summary>
            /// Example: allowedSpace 600 with columns "*" and "2*" gives a total of 300. The first
            /// column gets 600 × 100/300 = 200 and the second gets 400, each raised to MinWidth if
            /// lower. Fixed columns return before the division, so a total of 0 is never used when
            /// every column is fixed.
            /// </summary>
            public void SetWidth(double allowedSpace, double totalPercentage)
            {
                if (IsStatic)
                {
                    element.Width = StaticWidth;
                    return;
                }

                var widthPercentage = allowedSpace*(Percentage/totalPercentage);
                element.Width = Math.Max(widthPercentage, MinWidth);
            }

            public void Resize(double newWidth)
            {
                element.Width = Math.Max(newWidth, MinWidth);
            }
        }

        #region Inner Classes

        public abstract class ResizeBehavior
        {
            /// <summary>
            /// A period of -1 equals Timeout.Infinite, so each start or Change fires the timer
            /// callback only once.
            /// </summary>
            private const long RefreshTime = -1;
            /// <summary>
            /// Milliseconds to wait after a width change before resizing. Changes that come in
            /// bursts lead to one resize.
            /// </summary>
            private const int Delay = 100;
            /// <summary>
            /// Pixels kept free on the right, subtracted from AllowedSpace.
            /// </summary>
            private const int Margin = 15;

            #region Fields

            protected readonly ItemsControl element;
            private double scrollBarWidth;
            private readonly Timer timer;

            #endregion

            #region Constructor

            public ResizeBehavior(ItemsControl element)
            {
                this.element = element ?? throw new ArgumentNullException("element");
                this.element.Loaded += OnLoaded;
                // A due time of 0 fires the callback once, right after construction, on a
                // thread-pool thread. It is marshalled to Application.Current's dispatcher, so
                // Application.Current must exist. The callback also re-subscribes SizeChanged,
                // which OnSizeChanged removes before restarting the timer.
                timer = new Timer((_) => Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        Resize();
                        this.element.SizeChanged += OnSizeChanged;
                    })),
                    null, 0, RefreshTime);
            }

            #endregion

            #region properties

            public bool Enabled { get; set; }

            public double AllowedSpace
            {
                // Example: ActualWidth 800, fixed columns 150, scroll bar 17 and Margin 15 gives
                // 618. Star columns do not count as allocated, so this value stays the same while
                // they are being resized.
                get { return ActualWidth - GetAllocatedSpace(GetColumns()) - scrollBarWidth - Margin; }
            }

            /// <summary>
            /// Searches the visual tree on every access, so it is null until the template has
            /// produced a ScrollViewer.
            /// </summary>
            private ScrollViewer ScrollViewer
            {
                get { return UIHelpers.FindChild<ScrollViewer>(element); }
            }

            private double ActualWidth
            {
                get { return element.ActualWidth; }
            }

            #endregion

            protected abstract GridViewColumnCollection GetColumns();

            private void OnColumnSizeChanged(GridViewColumn column, double newWidth)
            {

                // This query is lazy and is evaluated again by both GetAllocatedSpace and Sum
                // below.
                var otherColumnsWithoutLast = GetColumns().Where(c => c != column);

                // Adding back the other columns' allocation leaves only this column's own fixed
                // width (if any) deducted from the control width. Subtracting the other columns'
                // actual widths then gives the space free for this column.
                var allocatedSpaceWithoutLast = GetAllocatedSpace(otherColumnsWithoutLast);
                var baseAllowedSpace = AllowedSpace + allocatedSpaceWithoutLast;

                var otherColumnWidth = otherColumnsWithoutLast.Sum(c => c.ActualWidth);
                var allowedSpace = baseAllowedSpace - otherColumnWidth;

                //the first stretchable column from this column onwards takes up the change
                var columnToStretch = GetColumns().SkipWhile(c => c != column).FirstOrDefault(c => GridViewColumnResizeBehavior(c)?.ShouldStretchOnResize ?? false);

                // first check we have a stretchable column, if we do then we want to re-size that column and the changed column
                if (columnToStretch != null)
                {
                    //if there is a min width for this column we need to let that take priority and reduce available space
                    var columnToStretchMinWidth = GridViewColumnResizeBehavior(columnToStretch)?.MinWidth ?? 0;

                    // Example: allowedSpace 50, stretch column 200 wide with MinWidth 80. Then
                    // available is 120, and a requested newWidth of 300 is capped at 170.
                    var available = columnToStretch.ActualWidth - columnToStretchMinWidth;
                    GridViewColumnResizeBehavior(column)?.Resize(Math.Min((allowedSpace + available), newWidth));
                    GridViewColumnResizeBehavior(columnToStretch)?.Resize((columnToStretch.ActualWidth - column.ActualWidth) + allowedSpace);
                }
            }

            #region Event handlers

            /// <summary>
            /// Headers, thumbs and the ScrollViewer exist only after the template is applied, so
            /// their hooks are set up here and not in the constructor.
            /// </summary>
            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                Resize();

                //if we have a scrollViewer watch for a scroll change it it 
                if (ScrollViewer != null)
                {
                    ScrollViewer.ScrollChanged += ScrollChanged;
                }

                element.SizeChanged += OnSizeChanged;
                SetupColumnGripper();
                SetupColumnSizeChangedEvents();
            }

            /// <summary>
            /// ExtentWidthChange of 0 also passes, so any scroll change that does not shrink the
            /// extent width runs this.
            /// </summary>
            private void ScrollChanged(object sender, ScrollChangedEventArgs e)
            {
                // if the extend has changed we want to resize
                if (e.ExtentWidthChange >= 0)
                {
                    // The difference between the control's width and the viewport width is taken
                    // as the vertical scroll bar's width.
                    scrollBarWidth = element.ActualWidth - ScrollViewer.ViewportWidth;

                    foreach (var c in GetColumns())
                    {
                        // Passing each column's current width re-runs the stretch logic with the
                        // new scroll bar width.
                        OnColumnSizeChanged(c, c.ActualWidth);
                    }
                }
            }

            private void OnSizeChanged(object sender, SizeChangedEventArgs e)
            {
                // Unsubscribing first means further width changes before the timer fires are
                // ignored. The timer callback re-subscribes after resizing.
                if (e.WidthChanged)
                {
                    element.SizeChanged -= OnSizeChanged;
                    timer.Change(Delay, RefreshTime);
                }
            }
            #endregion

            #region Resize
            private void Resize()
            {
                // Before the first layout ActualWidth is 0, so nothing is done until the control
                // has a real width.
                if (!Enabled || ActualWidth == 0)
                {
                    return;
                }

                var resizeBehaviors = GridViewColumnResizeBehaviors(GetColumns()).ToList();
                // Columns without a behavior are left out here. Fixed columns are included but add
                // 0.
                var totalMultiplier = resizeBehaviors.Sum(x => x.Percentage);

                foreach (var gridViewColumnResizeBehavior in resizeBehaviors)
                {
                    // AllowedSpace is read again for each column. It does not change in this loop,
                    // because star columns are not part of the allocated space.
                    gridViewColumnResizeBehavior.SetWidth(AllowedSpace, totalMultiplier);
                }
            }

            private void SetupColumnSizeChangedEvents()
            {
                // we cannot add size changed for the last
                foreach (var column in GetColumns().Take(GetColumns().Count - 1))
                {
                    // Only a Header that is itself a GridViewColumnHeader gets a handler. Columns
                    // whose Header is text or null are never watched.
                    if (column.Header is GridViewColumnHeader header)
                    {
                        header.SizeChanged += (s, a) => OnColumnSizeChanged(column, a.NewSize.Width);
                    }
                }

            }
            #endregion

            /// <summary>
            /// DisableGripper is read only here, on Loaded, so setting it after load has no effect
            /// on the thumbs.
            /// </summary>
            private void SetupColumnGripper()
            {
                var thumbs = UIHelpers.FindChildren<Thumb>(this.element);
                foreach (var thumb in thumbs)
                {
                    // FindParent returns the thumb's nearest GridViewColumnHeader ancestor, so
                    // thumbs outside headers give null and are skipped.
                    var gridViewColumnHeader = UIHelpers.FindParent<GridViewColumnHeader>(thumb);

                    if (gridViewColumnHeader?.Column != null)
                    {
                        var gripperIsDisable = GridViewColumnResizeBehavior(gridViewColumnHeader.Column)?.GripperIsDisable ?? false;
                        if (gripperIsDisable)
                        {
                            thumb.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            #region static
            protected static double GetAllocatedSpace(IEnumerable<GridViewColumn> gridViewColumns)
            {
                var i = 0.0;

                foreach (var column in gridViewColumns)
                {
                    // Columns with no behavior count at their actual width. Fixed columns count at
                    // their parsed width, and star columns count as 0.
                    var resizeElement = (GridViewColumnResizeBehavior)column.GetValue(GridViewColumnResizeBehaviorProperty);

                    // if no behavior assume actual width
                    if (resizeElement == null)
                    {
                        i += column.ActualWidth;
                        continue;
                    }

                    // only count static widths
                    if (resizeElement.IsStatic)
                    {
                        i += resizeElement.StaticWidth;
                    }
                }

                return i;
            }

            protected static IEnumerable<GridViewColumnResizeBehavior> GridViewColumnResizeBehaviors(GridViewColumnCollection gridViewColumns)
            {
                // Columns with no behavior attached are filtered out, so every item returned is
                // non-null.
                return from GridViewColumn column in gridViewColumns
                       where GridViewColumnResizeBehavior(column) != null
                       select GridViewColumnResizeBehavior(column);

            }

            protected static GridViewColumnResizeBehavior GridViewColumnResizeBehavior(GridViewColumn column)
            {
                return column.GetValue(GridViewColumnResizeBehaviorProperty) as GridViewColumnResizeBehavior;
            }

            #endregion
        }

        public class TreeViewResizeBehavior : ResizeBehavior
        {
            public TreeViewResizeBehavior(TreeView element) : base(element)
            {
            }

            protected override GridViewColumnCollection GetColumns()
            {
                // The first header row presenter found in the TreeView's visual tree supplies the
                // columns.
                var headerPresenter = UIHelpers.FindChild<GridViewHeaderRowPresenter>(element);
                if (headerPresenter != null)
                {
                    // An empty new collection lets callers loop over nothing instead of checking
                    // for null.
                    return headerPresenter.Columns ?? new GridViewColumnCollection();
                }

                return new GridViewColumnCollection();
            }
        }

        public class ListViewResizeBehavior : ResizeBehavior
        {
            private ListView ListView
            {
                get { return element as ListView; }
            }

            public ListViewResizeBehavior(ListView element) : base(element)
            {
            }

            /// <summary>
            /// Only a ListView whose View is a GridView has columns; any other view gives an empty
            /// collection.
            /// </summary>
            protected override GridViewColumnCollection GetColumns()
            {
                if (ListView != null)
                {
                    var view = ListView.View as GridView;
                    if (view != null)
                    {
                        return view.Columns;
                    }
                }

                return new GridViewColumnCollection();
            }
        }

        #endregion
    }
}
