// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop, DragInfo and DropInfo (gong-wpf-dragdrop,
// GongSolutions.WPF.DragDrop, not served here): the attached properties IsDragSource, DragHandler,
// IsDropTarget and DropHandler. They hook an element's mouse and WPF drag/drop events and hand them to
// the IDragSource / IDropTarget set as its handler.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        // The drag under way from a drag source of this program, and where the mouse went down.
        private static DragInfo currentDrag;
        private static DragInfo pendingDrag;
        private static Point dragStartPosition;

        // The drop information of the last DragOver, whose effect a drop takes.
        private static DropInfo lastDropInfo;

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)obj;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)obj;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = (UIElement)sender;
            var itemContainer = FindItemContainer(e.OriginalSource as DependencyObject, source);
            pendingDrag = new DragInfo(source, itemContainer, GetItem(itemContainer));
            dragStartPosition = e.GetPosition(source);
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var source = (UIElement)sender;
            var dragInfo = pendingDrag;
            if (dragInfo == null || dragInfo.VisualSource != source || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var moved = e.GetPosition(source) - dragStartPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            pendingDrag = null;
            // With no DragHandler set, this stub starts no drag, whereas gong-wpf-dragdrop falls
            // back to its default drag handler.
            var handler = GetDragHandler(source);
            if (handler == null)
            {
                return;
            }

            try
            {
                if (!handler.CanStartDrag(dragInfo))
                {
                    return;
                }

                handler.StartDrag(dragInfo);
                if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
                {
                    return;
                }

                currentDrag = dragInfo;
                var result = System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(DragInfo), dragInfo), dragInfo.Effects);
                if (result == DragDropEffects.None)
                {
                    handler.DragCancelled();
                }

                handler.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception exception)
            {
                if (!handler.TryCatchOccurredException(exception))
                {
                    throw;
                }
            }
            finally
            {
                currentDrag = null;
            }
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            // With no DropHandler set, this stub leaves the drag event alone, whereas
            // gong-wpf-dragdrop falls back to its default drop handler.
            if (handler == null)
            {
                return;
            }

            var dropInfo = CreateDropInfo((UIElement)sender, e);
            // Only the effect is passed back to WPF. This stub draws no drag adorner or drop
            // target adorner, whereas gong-wpf-dragdrop shows both during a drag.
            handler.DragOver(dropInfo);
            lastDropInfo = dropInfo;
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
            {
                return;
            }

            handler.DragLeave(CreateDropInfo((UIElement)sender, e));
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
            {
                return;
            }

            var dropInfo = CreateDropInfo((UIElement)sender, e);
            if (lastDropInfo != null && lastDropInfo.VisualTarget == sender)
            {
                dropInfo.Effects = lastDropInfo.Effects;
            }

            lastDropInfo = null;
            handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;

            // The drag source is told of the drop unless it was a move, which the target has done.
            if (dropInfo.DragInfo != null && dropInfo.Effects != DragDropEffects.Move)
            {
                GetDragHandler(dropInfo.DragInfo.VisualSource)?.Dropped(dropInfo);
            }
        }

        private static DropInfo CreateDropInfo(UIElement target, DragEventArgs e)
        {
            var dragInfo = e.Data.GetDataPresent(typeof(DragInfo)) ? currentDrag : null;
            var itemContainer = FindItemContainer(e.OriginalSource as DependencyObject, target);
            // Only the item under the mouse and the drop position are filled in.
            // Gong-wpf-dragdrop's DropInfo also works out the insert index, insert position and
            // target collection, which this stub does not provide.
            return new DropInfo
            {
                Data = dragInfo != null ? dragInfo.Data : e.Data,
                DragInfo = dragInfo,
                DropPosition = e.GetPosition(target),
                KeyStates = e.KeyStates,
                TargetItem = GetItem(itemContainer),
                VisualTarget = target
            };
        }

        /// <summary>
        /// The nearest item container (list or tree item) at or above an element, within the given root.
        /// </summary>
        private static UIElement FindItemContainer(DependencyObject element, UIElement root)
        {
            while (element != null && element != root)
            {
                if (element is UIElement uiElement && ItemsControl.ItemsControlFromItemContainer(uiElement) != null)
                {
                    return uiElement;
                }

                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }

        private static object GetItem(UIElement itemContainer)
        {
            if (itemContainer == null)
            {
                return null;
            }

            var owner = ItemsControl.ItemsControlFromItemContainer(itemContainer);
            return owner.ItemContainerGenerator.ItemFromContainer(itemContainer);
        }
    }

    internal class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, UIElement visualSourceItem, object sourceItem)
        {
            VisualSource = visualSource;
            VisualSourceItem = visualSourceItem;
            SourceItem = sourceItem;
        }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        public object SourceItem { get; }

        public UIElement VisualSource { get; }

        public UIElement VisualSourceItem { get; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }

        public IDragInfo DragInfo { get; set; }

        public Point DropPosition { get; set; }

        public DragDropEffects Effects { get; set; }

        public DragDropKeyStates KeyStates { get; set; }

        public object TargetItem { get; set; }

        public UIElement VisualTarget { get; set; }
    }
}
