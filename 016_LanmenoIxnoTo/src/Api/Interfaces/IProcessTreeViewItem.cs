using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.Api.Interfaces
{
	/// <summary>
	/// Represents an object that is displayed in the process tree.
	/// </summary>
	internal interface IProcessTreeViewItem
	{
		/// <summary>
		/// Indicates whether or not this item has child items.
		/// </summary>
		bool IsCollapsible { get; }

		/// <summary>
		/// Indicates whether or not this item is expanded in the tree.
		/// </summary>
		bool IsExpanded { get; set; }

		/// <summary>
		/// Indicates whether or not this item is selected in the tree.
		/// </summary>
		bool IsSelected { get; set; }

		/// <summary>
		/// Indicates whether this is the item that the debugger is currently paused at.
		/// </summary>
		bool IsCurrentDebugTargetInPausedDebugger { get; }

		/// <summary>
		/// Indicates whether this is the item that is currently being debugged.
		/// </summary>
		bool IsCurrentDebugTargetInRunningDebugger { get; }

		/// <summary>
		/// Indicates whether this is the last function step that that the debugger is currently paused at.
		/// <para>This applies in the case that a breakpoint has been breakpoint has been hit while stepping out as the last step next to the return step. 
		/// In this case there is no corresponding line entry in the process tree.</para>
		/// </summary>
		bool IsCurrentDebugTargetLastFunctionInPausedDebugger { get; }

		/// <summary>
		/// Indicates whether or not this item has a placeholder showing in the tree.
		/// </summary>
		bool ShowsPlaceHolder { get; }

		/// <summary>
		/// The command to execute when toggling this item's breakpoint status.
		/// </summary>
		ICommand ToggleBreakpointCommand { get; }

		/// <summary>
		/// The command to execute when toggling this item's logging status.
		/// </summary>
		ICommand ToggleLoggingCommand { get; }

		/// <summary>
		/// Get the component type of this item.
		/// </summary>
		System.Type ComponentType { get; }

        /// <summary>
        /// Statistics gathered by the debugger for this item, shown in the process tree.
        /// </summary>
        DebugStatistics DebugStatistics { get; }

		/// <summary>
		/// Indicates whether or not this item is logging enabled
		/// </summary>
        bool IsLoggingEnabled { get; }

        /// <summary>
        /// Indicates whether or not this item is has a breakpoint
        /// </summary>
        bool HasBreakpoint { get; }
    }
}
