/*
 * Fills the process tree interface with fixed values for an item that has no domain data of its
 * own. Debug, logging and breakpoint members return false or null. Expanded and selected state
 * always read false.
 */
using System.ComponentModel;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Interfaces;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Model
{
    /// <summary>
    /// Dummy item that has a dummy domain item as inner item.
    /// Used for items that are entirely determined by the UI, 
    /// e.g. place holders.
    /// </summary>
    public class DummyItem : UIItem<DummyDomainItem>, IProcessTreeViewItem
    {
        private bool showsPlaceHolder;

        public DummyItem(UIController controller) : base(DummyDomainItem.Instance, controller) { }

        /// <summary>
        /// No command is offered, so breakpoint and logging toggles have nothing to run.
        /// </summary>
        public System.Windows.Input.ICommand ToggleBreakpointCommand => null;

        public System.Windows.Input.ICommand ToggleLoggingCommand => null;

        public bool IsCurrentDebugTargetInPausedDebugger => false;

        public bool IsCollapsible => false;

        [Browsable(false)]
        public override bool IsExpanded { get { return false; } set {  } }

        /// <summary>
        /// Selection is ignored the same way as expansion.
        /// </summary>
        public override bool IsSelected { get { return false; } set { } }

        /// <summary>
        /// This is the only mutable state here. Change notification is raised only when the value
        /// actually changes.
        /// </summary>
        public bool ShowsPlaceHolder
        {
            get { return showsPlaceHolder; }
            set 
            {
                if(showsPlaceHolder!=value)
                {
                    showsPlaceHolder = value;
                    NotifyPropertyChanged(nameof(ShowsPlaceHolder));
                }
            }
        }

        public bool IsCurrentDebugTargetInRunningDebugger => false;

        public bool IsCurrentDebugTargetLastFunctionInPausedDebugger => false;

        public Type ComponentType => null;

        public DebugStatistics DebugStatistics => null;

        public bool IsLoggingEnabled => false;

        public bool HasBreakpoint => false;
    }
}
