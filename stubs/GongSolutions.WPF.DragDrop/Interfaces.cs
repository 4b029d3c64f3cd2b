// Stand-in for the gong-wpf-dragdrop interfaces IDragSource, IDropTarget, IDragInfo and IDropInfo
// (GongSolutions.WPF.DragDrop, not served here): what a drag source and a drop target are told, as
// the designer's handlers use it.

using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Starts drags from an element marked with <see cref="DragDrop.IsDragSourceProperty"/>.
    /// </summary>
    public interface IDragSource
    {
        /// <summary>
        /// Called when a drag may start; a drag starts only when this returns true.
        /// </summary>
        bool CanStartDrag(IDragInfo dragInfo);

        /// <summary>
        /// Fills in the data and allowed effects; with no data or no effect nothing is dragged.
        /// </summary>
        void StartDrag(IDragInfo dragInfo);

        /// <summary>
        /// Called after the drop target's Drop, unless its effect was Move.
        /// </summary>
        void Dropped(IDropInfo dropInfo);

        /// <summary>
        /// Called when the drag has ended, with its outcome.
        /// </summary>
        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        /// <summary>
        /// Called when the drag has ended without a drop.
        /// </summary>
        void DragCancelled();

        /// <summary>
        /// Called with an exception thrown during the drag; returns true when it is handled.
        /// </summary>
        bool TryCatchOccurredException(Exception exception);
    }

    /// <summary>
    /// Takes drops on an element marked with <see cref="DragDrop.IsDropTargetProperty"/>.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called as the drag moves over the target; sets the effect the drop would have.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Called when the data is dropped.
        /// </summary>
        void Drop(IDropInfo dropInfo);

        /// <summary>
        /// Called when the drag leaves the target. A target that has nothing to clean up need not implement it.
        /// </summary>
        void DragLeave(IDropInfo dropInfo)
        {
        }
    }

    /// <summary>
    /// A drag that is starting or under way.
    /// </summary>
    public interface IDragInfo
    {
        object Data { get; set; }

        DragDropEffects Effects { get; set; }

        /// <summary>
        /// The data item under the mouse when the drag started.
        /// </summary>
        object SourceItem { get; }

        /// <summary>
        /// The element marked as drag source.
        /// </summary>
        UIElement VisualSource { get; }

        /// <summary>
        /// The item container under the mouse when the drag started.
        /// </summary>
        UIElement VisualSourceItem { get; }
    }

    /// <summary>
    /// A drag over, or a drop on, a drop target.
    /// </summary>
    public interface IDropInfo
    {
        object Data { get; }

        /// <summary>
        /// The drag, when it started from a drag source of this program; null otherwise.
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// The mouse position relative to the target element.
        /// </summary>
        Point DropPosition { get; }

        DragDropEffects Effects { get; set; }

        DragDropKeyStates KeyStates { get; }

        /// <summary>
        /// The data item under the mouse, or null.
        /// </summary>
        object TargetItem { get; }

        /// <summary>
        /// The element marked as drop target.
        /// </summary>
        UIElement VisualTarget { get; }
    }
}
