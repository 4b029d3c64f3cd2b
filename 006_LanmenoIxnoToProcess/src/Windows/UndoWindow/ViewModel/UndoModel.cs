/*
 * A display node for the undo list, holding a caption, the underlying object in Tag and child
 * nodes, settable only by derived classes.
 */
using System.Collections.ObjectModel;

namespace Lanmeno.IxnoTo.Process.Windows.UndoWindow.ViewModel
{
    public class UndoModel
    {
        public string DisplayName { get; protected set; }

        public object Tag { get; protected set; }

        public ObservableCollection<UndoModel> Items { get; protected set; }
    }
}
