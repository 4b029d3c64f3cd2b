using System;
using System.Linq;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.IxnoTo.Process.Controls.ProcessControl.Helpers;

namespace Lanmeno.IxnoTo.Process.Controls.ProcessControl
{
    /// <summary>
    /// Encapsulates the information required to create an insertion mark adorner when dragging items in the process tree and list
    /// </summary>
    class AdornerDetails
    {
        /// <summary>
        /// Creates a new AdornerDetails object
        /// </summary>
        public static AdornerDetails Create(ProcessBase process, IDropInfo dropInfo, UIItem defaultItem)
        {
            // Decide on where to display the adorner based on what the target item is
            var targetItem = dropInfo.TargetItem as UIItem;
            // No UIItem under the cursor, for example an empty area, puts the mark at the top of
            // the default item; ItemBoundsToUse is left null.
            if (targetItem == null)
            {
                return new AdornerDetails
                {
                    ItemToAdorn = defaultItem,
                    AdornerAtTop = true
                };
            }
            if (targetItem is ExecutionPath)
            {
                var executionPath = targetItem as ExecutionPath;
                // An empty path has no function to mark, so the path itself is used and the mark
                // sits below it.
                var itemToAdorn = executionPath.Functions.Any() ? executionPath.Functions.Last() : targetItem as UIItem;
                return new AdornerDetails
                {
                    ItemToAdorn = itemToAdorn,
                    ItemBoundsToUse = itemToAdorn,
                    AdornerAtTop = false
                };
            }
            if (targetItem is Function)
            {
                if (DragDropUtilities.GetDragPosition(dropInfo) == DragDropUtilities.DragPosition.Before)
                {
                    return new AdornerDetails
                    {
                        ItemToAdorn = targetItem,
                        ItemBoundsToUse = targetItem,
                        AdornerAtTop = true
                    };
                }
                // When dropping a function after another function, we are actually moving it as the last function of the previous execution path (if there's one),
                // or as the last function of the parent function (if there's no more execution paths), or after the parent function when there's no more
                // functions
                var function = targetItem as Function;
                UIItem nextItem = null;
                // Walks up nested functions: an empty sibling slot sends the search to the next
                // execution path of the parent function, and an exhausted parent moves the walk
                // one level up. The loop stops once an item is found or the function's parent is
                // no longer an execution path.
                while (nextItem == null && function.Parent is ExecutionPath)
                {
                    var path = function.Parent as ExecutionPath;
                    nextItem = path.Functions.GetNextItem(function);
                    if (nextItem == null)
                    {
                        var parentFunction = path.Parent as Function;
                        nextItem = parentFunction.ExecutionPaths.GetNextItem(path);
                        if (nextItem == null)
                            function = parentFunction;
                    }
                }
                // Reached when the walk climbs to a function that is not inside an execution path;
                // its next sibling is looked up among the process's own functions.
                if (nextItem == null)
                    nextItem = process.Functions.GetNextItem(function);
                // Bounds stay on the dropped-on function while the mark attaches to the following
                // item, so it draws below the target even when nextItem is null and the default
                // item is used.
                return new AdornerDetails
                {
                    ItemToAdorn = nextItem ?? defaultItem,
                    ItemBoundsToUse = targetItem,
                    AdornerAtTop = true
                };
            }
            if (targetItem is DummyItem)
            {
                // Dropping on the placeholder appends to the process, so bounds come from its last
                // function when one exists.
                return new AdornerDetails
                {
                    ItemToAdorn = defaultItem,
                    ItemBoundsToUse = process.Functions.Any() ? process.Functions.Last() : defaultItem,
                    AdornerAtTop = true
                };
            }
            // Any other UIItem kind has no placement rule and stops the drag with this exception.
            throw new Exception("Adorner on " + targetItem.GetType().Name + " not supported.");
        }
        /// <summary>
        /// Item to attach the adorner to
        /// </summary>
        public UIItem ItemToAdorn { get; private set; }
        /// <summary>
        /// Item whose bounds will be used to display the adorner
        /// </summary>
        public UIItem ItemBoundsToUse { get; private set; }
        /// <summary>
        /// Whether to display the adorner at the top of the item.
        /// When false, adorner will be displayed at the bottom of the item.
        /// </summary>
        public bool AdornerAtTop { get; private set; }
    }
}
