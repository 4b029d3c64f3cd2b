using System.Linq;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Controls.DebugCallStackControl
{
    /// <summary>
    /// The call stack of the thread being debugged, innermost call first.
    /// </summary>
    internal sealed class DebugCallStackControl : UserControl
    {
        public DebugCallStackControl(MainViewController controller)
        {
            var callStack = new ListBox();
            Content = callStack;

            // The same thread updates that refresh the process designers refresh the stack.
            controller.UIController.ProcessDebugThreadInfo += threadInfo => callStack.ItemsSource = threadInfo?.CallStackItems?.ToList();
        }
    }
}
