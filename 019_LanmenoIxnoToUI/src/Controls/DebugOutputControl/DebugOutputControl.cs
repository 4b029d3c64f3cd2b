/*
 * Links one read-only text box to the events of two debuggers, the solution debugger and the
 * component debugger, and turns each event into one appended line. The DebugModeEntered event of
 * either debugger clears the box, so output from one session stays visible until the next session
 * begins. All handlers are attached in the constructor and are not removed here.
 */
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.UI.Controls.DebugOutputControl
{
    /// <summary>
    /// The debugger's output: compile and attach errors, results, uncaught exceptions, trace logs
    /// and service starts and stops, one line each. It is cleared when debugging starts.
    /// </summary>
    internal sealed class DebugOutputControl : UserControl
    {
        /// <summary>
        /// Read-only, so the user can select and copy the text but not edit it; wrapping plus an
        /// automatic vertical scroll bar keeps long error texts readable.
        /// </summary>
        private readonly TextBox output = new() { IsReadOnly = true, TextWrapping = System.Windows.TextWrapping.Wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public DebugOutputControl(MainViewController controller)
        {
            Content = output;

            var solutionDebug = controller.SolutionDebugController;
            solutionDebug.DebugModeEntered += (sender, e) => output.Clear();
            solutionDebug.CompileFailed += (sender, e) => Write($"Compile failed: {e.CompileErrors}");
            solutionDebug.AttachFailed += (sender, e) => Write($"Attach failed: {e.AttachErrors}");
            solutionDebug.ThreadFinished += (sender, e) => Write($"Thread {e.ThreadInfo.Id} finished: {e.Result}");
            solutionDebug.ThreadUncaughtException += (sender, e) => Write($"Thread {e.ThreadInfo.Id} uncaught exception: {e.Exception.Message}");
            solutionDebug.TraceLog += (sender, e) => Write($"{e.Location}: {e.Message}");
            solutionDebug.ServiceStarted += (sender, e) => Write($"Service {e.ServiceName} started");
            solutionDebug.ServiceStopped += (sender, e) => Write($"Service {e.ServiceName} stopped");
            solutionDebug.ServiceStartFailed += (sender, e) => Write($"Service {e.ServiceName} failed to start: {e.Exception.Message}");
            solutionDebug.ServiceStopFailed += (sender, e) => Write($"Service {e.ServiceName} failed to stop: {e.Exception.Message}");

            var componentDebug = controller.ComponentDebugController;
            componentDebug.DebugModeEntered += args => output.Clear();
            componentDebug.CompileFinished += (compiled, process, compileErrors) =>
            {
                // CompileFinished is raised on success too, and only a failed compile writes a
                // line.
                if (!compiled)
                    Write($"Compile failed: {compileErrors}");
            };
            componentDebug.AttachFailed += attachErrors => Write($"Attach failed: {attachErrors}");
            // Component lines carry no thread id: the thread info passed here, and the ids passed
            // with an uncaught exception, are not written.
            componentDebug.ProcessFinished += (threadInfo, result) => Write($"Process finished: {result}");
            componentDebug.ProcessUncaughtException += (threadInfo, processId, functionId, functionLog, exception) => Write($"Uncaught exception: {exception.Message}");
            componentDebug.TraceLog += (location, message) => Write($"{location}: {message}");
            // Each line starts with the time the event reported, in that value's default text
            // form.
            componentDebug.ServiceEventFired += (eventName, fireTime) => Write($"{fireTime}: event {eventName} fired");
            componentDebug.ServiceEventRejected += (eventName, rejectTime) => Write($"{rejectTime}: event {eventName} rejected");
            componentDebug.ServiceStartFailed += (serviceName, exception) => Write($"Service {serviceName} failed to start: {exception.Message}");
            componentDebug.ServiceStopped += serviceName => Write($"Service {serviceName} stopped");
            componentDebug.ServiceStopFailed += (serviceName, exception) => Write($"Service {serviceName} failed to stop: {exception.Message}");
        }

        private void Write(string line)
        {
            output.AppendText(line + System.Environment.NewLine);
            // Scrolling after every append keeps the newest line in view, even if the user had
            // scrolled up.
            output.ScrollToEnd();
        }
    }
}
