using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Packages.Api.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// Static helpers for error dialogs, UI-thread dispatch, visual tree searches and the busy
    /// cursor.
    /// </summary>
    public static class UIHelpers
    {
        #region Error message helpers

        public static void ShowErrorMessageBox(Exception exception)
        {
            // Flattens wrapper exceptions: each inner error of an aggregate goes on its own line,
            // and reflection wrappers are unwrapped to their cause.
            string GetErrorText(Exception ex) =>
                ex switch
                {
                    AggregateException aggregateException => string.Join(Environment.NewLine, aggregateException.InnerExceptions.Select(x => GetErrorText(x))),
                    TargetInvocationException targetInvocationException => GetErrorText(targetInvocationException.InnerException),
                    _ => ex.Message
                };

            // Walks the stack from frame 1 to the first caller outside this class and mscorlib, so
            // the log entry is named after the calling class.
            string GetClassFullName()
            {
                Type declaringType = null;
                var stackTrace = new StackTrace();
                var i = 1;
                while (declaringType == null || declaringType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase) || declaringType == typeof(UIHelpers))
                {
                    declaringType = stackTrace.GetFrame(i).GetMethod().DeclaringType;
                    i++;
                }
                return declaringType.FullName;
            };

            // Only the package exceptions listed below are logged, and they show a friendlier
            // message in place of the raw exception text.
            if (IsHandledPackagesException(exception, out var message))
                LogManager.Instance.GetLogger(GetClassFullName()).Log(exception);

            ShowErrorMessageBox(message ?? GetErrorText(exception));
        }

        /// <summary>
        /// Without an Application instance no dialog can be shown, so the text is thrown instead.
        /// </summary>
        public static void ShowErrorMessageBox(string errorText)
        {
            // If we don't have an application running, we need to throw an exception containing the error message
            // This will be the case where we're running as part of the standard component view for test harnesses, and
            // will in turn propagate the error message back to the remote Designer code instrumentation calls that relates
            // to that test harness. This will allow the user to see the error, which otherwise would be swallowed.
            if (Application.Current == null)
                throw new Exception(errorText);

            MessageBox.Show(Application.Current.MainWindow, errorText, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        internal static bool IsHandledPackagesException(Exception exception, out string message)
        {
            switch (exception)
            {
                case PackageDownloadException:
                    message = "An error occurred while downloading plugins and other packages. This can occur if your internet connection is down. Check your connection and please try again.";
                    return true;
                case PackageNotCompatibleException:
                    message = "The solution is not compatible with this version of IxnoTo. Please upgrade the Designer.";
                    return true;
                default:
                    message = null;
                    return false;
            }
        }

        #endregion

        #region User input helpers

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        /// <summary>
        /// Returns the system double-click interval in milliseconds.
        /// </summary>
        public static int GetMouseDoubleClickTime()
        {
            return (int)GetDoubleClickTime();
        }

        #endregion

        #region Invoke helpers

        /// <summary>
        /// Runs inline when already on the UI thread, because a synchronous Invoke from that thread
        /// is not needed there.
        /// </summary>
        public static void ExecuteOnUIThread(Action action)
        {
            // Applications that are not GUI apps will need to use a different mechanism for running something
            // synchronously on some other thread.
            if (Application.Current == null)
                throw new Exception("The action cannot be executed on the UI thread as there is no Application instance available.");

            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// The sender is wrapped with empty event args into the argument array for the invocation.
        /// </summary>
        public static void RaiseEventHandlerOnUIThread(EventHandler eventHandler, object sender)
        {
            RaiseEventOnUIThread(eventHandler, sender, EventArgs.Empty);
        }

        public static void RaiseEventHandlerOnUIThread<TEventArgs>(EventHandler<TEventArgs> eventHandler, object sender, TEventArgs eventArgs)
        {
            RaiseEventOnUIThread(eventHandler, [sender, eventArgs]);
        }

        /// <summary>
        /// Wraps the <paramref name="event"/> invocation with WPF dispatcher calls, so the <paramref name="event"/> handlers are called in the dispatcher thread instead of the <paramref name="event"/> owner thread.
        /// </summary>
        /// <param name="event">The event to be invoked.</param>
        /// <param name="args">The arguments for the <paramref name="event"/> handlers.</param>
        public static void RaiseEventOnUIThread(Delegate @event, params object[] args)
        {
            // A null event means there are no subscribers, so nothing is raised.
            if (@event == default)
                return;

            // Each subscriber is dispatched on its own, because handlers can belong to objects
            // with different dispatchers.
            var delegates = @event.GetInvocationList();
            foreach (var @delegate in delegates)
            {
                var target = @delegate.Target;
                // If the source owner doesn't implements DispatcherObject, that's means is not a UI component, so it don't need to be wrapped.
                if (target is not DispatcherObject targetAsDispatcherObject)
                {
                    // Cover the ISynchronizeInvoke case, which not depends on a message pump, but for be thread safe.
                    if (target is ISynchronizeInvoke targetAsSynchronizeInvoke)
                    {
                        if (targetAsSynchronizeInvoke.InvokeRequired)
                            targetAsSynchronizeInvoke.Invoke(@delegate, args);
                        else
                            @delegate.DynamicInvoke(args);
                    }
                    else if (Application.Current != null)
                        Application.Current.Dispatcher.Invoke(@delegate, args);
                    else
                        @delegate.DynamicInvoke(args);
                    // Delegates with no dispatcher of their own never fall through to the
                    // DispatcherObject handling below.
                    continue;
                }

                // Calls directly when already on the dispatcher of the target, which avoids a
                // needless Invoke.
                if (targetAsDispatcherObject.Dispatcher.CheckAccess())
                    @delegate.DynamicInvoke(args);
                else
                    targetAsDispatcherObject.Dispatcher.Invoke(@delegate, args);
            }
        }

        #endregion

        #region Visual tree helpers

        /// <summary>
        /// Returns the child itself when it is already a T. Content elements start from their
        /// logical parent, because VisualTreeHelper only accepts Visual objects.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {

            T parent = child as T;
            if (parent != null)
                return parent;

            var current = child is FrameworkContentElement frameworkContentElement ? frameworkContentElement.Parent : child;
            // Non-visual objects stop the walk here, because VisualTreeHelper.GetParent would
            // reject them.
            if (current is not Visual)
                return default;

            while (current != null && current is not T)
                current = VisualTreeHelper.GetParent(current);

            return current as T;
        }

        /// <summary>
        /// Depth-first search that returns the first T found, or null when there is none or when
        /// the parent is null.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T child = null;
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++)
            {
                var dependencyObject = VisualTreeHelper.GetChild(parent, i);
                if (dependencyObject is T grandChild)
                {
                    return grandChild;
                }
                child = FindChild<T>(dependencyObject);
                if (child != null)
                    break;
            }
            return child;
        }

        /// <summary>
        /// Lazily yields every T beneath parent in depth-first order, including Ts nested inside
        /// other Ts.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent != null)
            {
                var childCount = VisualTreeHelper.GetChildrenCount(parent);
                for (var i = 0; i < childCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T childT)
                        yield return childT;

                    var childrenOfT = FindChildren<T>(child);
                    foreach (var childOfT in childrenOfT)
                        yield return childOfT;
                }
            }
        }

        #endregion

        #region Cursor handling

        /// <summary>
        /// Shows or hides the busy state of the application.
        /// </summary>
        /// <param name="busy">True to show the busy state, false to hide it.</param>
        public static void SetBusyState(bool busy)
        {
            // OverrideCursor applies to the whole application; null restores the normal cursors.
            Mouse.OverrideCursor = busy ? Cursors.Wait : null;
        }

        #endregion
    }
}
