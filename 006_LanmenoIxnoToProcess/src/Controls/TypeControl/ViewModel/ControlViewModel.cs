/*
 * Serves the type list as a drag source. The constructor builds one node per type known to the
 * type manager. StartDrag decides whether a dragged node carries its type descriptor as a copy
 * operation or starts no drag at all.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GongSolutions.Wpf.DragDrop;
using Lanmeno.Beltaro.Common.SDK.Manager;
using System.Windows;

namespace Lanmeno.IxnoTo.Process.Controls.TypeControl.ViewModel
{
    public class ControlViewModel : IDragSource
    {
        MainViewController controller;

        public ControlViewModel(MainViewController controller)
        {
            this.controller = controller;
            // ToList makes a fixed snapshot, so types registered after construction do not appear
            // in AllTypes.
            AllTypes = new ReadOnlyCollection<NodeViewModel>(controller.UIController.TypeManager.Types.Select(type => new NodeViewModel(type)).ToList());
        }

        //-----------------------------------Public Properties---------------------------------

        /// <summary>
        /// View models for each supported type
        /// </summary>
        public ReadOnlyCollection<NodeViewModel> AllTypes { get; private set; }

        //-------------------------------------Public Methods----------------------------------

        /// <summary>
        /// Called when dragging is cancelled.
        /// </summary>
        /// <param name="dropInfo">Dragging parameters</param>
        public void Dropped(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Called when the user starts dragging a tree node.
        /// </summary>
        /// <param name="dragInfo">Dragging parameters</param>
        public void StartDrag(IDragInfo dragInfo)
        {
            // In debug mode, or when nothing is under the pointer, the drag is refused by clearing
            // its data and allowing no effect.
            if (controller.DebugMode || dragInfo.SourceItem == null)
            {
                dragInfo.Data = null;
                dragInfo.Effects = DragDropEffects.None;
                return;
            }

            // Any source item that is not a NodeViewModel raises an exception instead of being
            // ignored.
            NodeViewModel s = dragInfo.SourceItem as NodeViewModel;
            if (s == null)
                throw new Exception("Dragged item is not of type NodeViewModel.");

            // Nodes without a type descriptor tag return here and leave Data and Effects as they
            // were.
            if (s.Tag == null || !(s.Tag is BeltaroTypeDescriptor))
                return;

            // The drop target receives the type descriptor itself as the payload, marked as a
            // copy.
            dragInfo.Data = s.Tag;
            dragInfo.Effects = DragDropEffects.Copy;
        }
    }
}
