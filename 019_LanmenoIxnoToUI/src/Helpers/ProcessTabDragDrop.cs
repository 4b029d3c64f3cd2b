using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.IxnoTo.UI.Helpers
{
    /// <summary>
    /// While an item is dragged, the inactive process tabs lose their close buttons, so that a
    /// drag over a tab header cannot close it.
    /// </summary>
    internal sealed class ProcessTabDragDrop
    {
        private List<ProcessControlDockContent> indicatedTabs = [];

        public void ShowInactiveProcessTabsForDragDrop(IEnumerable<ProcessControlDockContent> processTabs)
        {
            indicatedTabs = processTabs.Where(tab => !tab.IsActive && tab.CanClose).ToList();
            foreach (var tab in indicatedTabs)
                tab.CanClose = false;
        }

        public void RemoveProcessTabDragDropIndicators()
        {
            foreach (var tab in indicatedTabs)
                tab.CanClose = true;
            indicatedTabs = [];
        }
    }
}
