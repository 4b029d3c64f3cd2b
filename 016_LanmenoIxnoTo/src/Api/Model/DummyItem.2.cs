/*
 * Placeholder tree item that meets IProcessTreeViewItem with fixed answers: no commands, no debug
 * state, no breakpoint or logging, and it is never expanded or selected. It is backed by the
 * shared DummyDomainItem.Instance. ShowsPlaceHolder is its only state.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Lanmeno.IxnoTo.API.Interfaces;

namespace Lanmeno.IxnoTo.API.Model
{
    public class DummyItem : UIItem<DummyDomainItem>, IProcessTreeViewItem
    {
		bool showsPlaceHolder;

        public DummyItem(UIController controller)
            : base(DummyDomainItem.Instance, controller)
        { }

        /// <summary>
        /// Both commands are null, so any binding to them has nothing to run.
        /// </summary>
        public ICommand ToggleBreakpointCommand => null;

        public ICommand ToggleLoggingCommand => null;

        public bool IsCurrentDebugTargetInPausedDebugger => false;

        public bool IsCollapsible => false;

        [Browsable(false)]
        public override bool IsExpanded { get => false; set { } }
        public override bool IsSelected { get => false; set { } }

        public bool ShowsPlaceHolder 
        {
            get => showsPlaceHolder; 
            set
            {
                // Notifies only on a real change, so repeated assignments of the same value raise
                // nothing.
                if (showsPlaceHolder != value)
                {
                    showsPlaceHolder = value;
                    OnPropertyChanged(nameof(ShowsPlaceHolder));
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
