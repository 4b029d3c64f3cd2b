using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Controls.CustomSelectionTreeView
{
    /// <summary>
    /// The solution tree. Its items' selection and expansion are bound to the items themselves, so
    /// after they change outside the tree it is laid out again.
    /// </summary>
    internal class CustomSelectionTreeView : TreeView
    {
        public void RefreshLayout() => UpdateLayout();
    }
}
