/*
 * Works out where the drag-and-drop insertion marker is drawn in the process view, from the item
 * under the pointer and the drag position. Create turns the target's kind into three answers: the
 * item to adorn, the item whose bounds size the marker, and whether the marker sits at that item's
 * top or bottom. Dropping after an item is shown as the top of the next item when there is one,
 * otherwise as the bottom of the last item. Target types it does not handle throw.
 */
using System.Linq;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Controls.ProcessControl.Helpers;

namespace Lanmeno.IxnoTo.UI.Controls.ProcessControl;

internal class AdornerDetails
{
    public UIItem? ItemToAdorn { get; private set; }

    /// <summary>
    /// Stays null when the drop target is not a UIItem, because only ItemToAdorn is set in that
    /// case.
    /// </summary>
    public UIItem? ItemBoundsToUse { get; private set; }

    public bool AdornerAtTop { get; private set; }

    public static AdornerDetails Create(ProcessBase process, IDropInfo dropInfo, UIItem defaultItem)
    {
        // Work out adorner position
        var targetUiItem = dropInfo.TargetItem as UIItem;

        if (targetUiItem == null) //i.e. target item is empty process and the default item (which is the item being dragged) provided
        {
            return new AdornerDetails()
            {
                ItemToAdorn = defaultItem,
                AdornerAtTop = true
            };
        }
        if (targetUiItem is ExecutionPath)
        {
            var targetExecutionPath = targetUiItem as ExecutionPath;
            // An empty execution path adorns the path itself, so the marker still shows at its
            // bottom.
            var itemToAdorn = targetExecutionPath.Functions.Any() ? targetExecutionPath.Functions.Last() : targetUiItem;

            return new AdornerDetails()
            {
                ItemToAdorn = itemToAdorn,
                ItemBoundsToUse = itemToAdorn,
                AdornerAtTop = false
            };
        }

        if (targetUiItem is Function)
        {
            // Before the target, the marker goes on the target's own top edge. Any other drag
            // position falls through to the next-item logic.
            if (DragDropUtilities.GetDragPosition(dropInfo) == RelativePosition.BeforeTarget)
            {
                return new AdornerDetails()
                {
                    ItemToAdorn = targetUiItem,
                    ItemBoundsToUse = targetUiItem,
                    AdornerAtTop = true
                };
            }
            else
            {
                var targetFunction = targetUiItem as Function;
                UIItem? itemToAdorn;
                UIItem? itemBoundsToUse;
                var adornerAtTop = false;

                if (!(targetFunction.Parent is ExecutionPath)) // Inside a Compound Function
                {
                    // Looks the next item up in the process's function list. If there is none, it
                    // falls back to defaultItem so the marker is never left without an item.
                    itemToAdorn = process.Functions.GetNextItem(targetFunction) ?? defaultItem;
                    itemBoundsToUse = itemToAdorn;
                    adornerAtTop = true;
                }
                else // Inside an Execution Path
                {
                    var executionPath = targetFunction.Parent as ExecutionPath;
                    var nextFunction = executionPath.Functions.GetNextItem(targetFunction);
                    // There is no following function, so the marker goes on the bottom of the
                    // path's last function.
                    if (nextFunction == null)
                    {
                        itemToAdorn = executionPath.Functions.Any() ? executionPath.Functions.Last() : targetFunction;
                        itemBoundsToUse = itemToAdorn;
                    }
                    else
                    {
                        itemToAdorn = nextFunction;
                        itemBoundsToUse = nextFunction;
                        adornerAtTop = true;
                    }
                }

                return new AdornerDetails()
                {
                    ItemToAdorn = itemToAdorn,
                    ItemBoundsToUse = itemBoundsToUse,
                    AdornerAtTop = adornerAtTop
                };
            }
        }

        if (targetUiItem is DummyItem)
        {
            return new AdornerDetails()
            {
                ItemToAdorn = defaultItem,
                ItemBoundsToUse = process.Functions.Any() ? process.Functions.Last() : defaultItem,
                AdornerAtTop = true
            };
        }

        // Reached for any UIItem that is not an ExecutionPath, Function or DummyItem.
        throw new System.Exception("Adorner on " + targetUiItem.GetType().Name + " not supported.");
    }
}
