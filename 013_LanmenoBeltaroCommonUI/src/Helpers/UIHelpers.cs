using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lanmeno.Beltaro.Common.UI.Helpers
{
    /// <summary>
    /// Helper methods for extracting UIElement information, updating UI elements.
    /// </summary>
    public static class UIHelpers
    {
        /// <summary>
        /// Gets the system mouse double click time, in milliseconds.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern UInt32 GetDoubleClickTime();

        /// <summary>
        /// Gets the mouse double click time in miliseconds.
        /// </summary>
        /// <returns>The MilliSeconds amount for mouse doubleclick.</returns>
        public static int GetMouseDoubleClickTime()
        {
            var time = GetDoubleClickTime();
            return (int) time;
        }

        /// <summary>
        /// Thread-safe way to execute an action on the UI thread.
        /// </summary>
        /// <param name="action">Action to perform.</param>
        public static void ExecuteOnUIThread(Action action)
        {
            //try to get either of them and not throw error
            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                return;
            }

            // If it's already on the UI thread then use this opportunity to do it immediately otherwise 
            // Dispatcher.BeginInvoke will always queue an action to do it.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                action.Invoke();
            }
            else
            {
                // Invoke blocks the calling thread until the action has run on the UI thread.
                // Exceptions from the action reach the caller.
                Application.Current.Dispatcher.Invoke(action);
            }
        }

		/// <summary>
		/// Thread-safe procedure to raise events on the UI thread.
		/// </summary>
		/// <param name="event">The event.</param>
		/// <param name="args">The arguments.</param>
		public static void RaiseEventOnUIThread(Delegate @event, params object[] args)
		{
			// if no intialize then return
			if (@event == null)
			{
				return;
			}

			// loop through the invocation list and run on UI thread.
			foreach (Delegate handler in @event.GetInvocationList())
			{
				// if it's base class is DispatcherObject then use the Dispatcher via Invoke.
				if (handler.Target is DispatcherObject dispObj)
				{
					// If it's already on the UI thread then use this opportunity to
					// do it immediately otherwise Dispatcher.BeginInvoke will always
					// queue an action to do it
					if (dispObj.Dispatcher.CheckAccess())
					{
						// DynamicInvoke wraps exceptions from the handler in
						// TargetInvocationException.
						handler.DynamicInvoke(args);
					}
					else
					{
						dispObj.Dispatcher.Invoke(handler, args);
					}
				}
				else
				{
					// Otherwise try to dispatch the target-object using ISynchroniseInvoke
					if ((handler.Target is ISynchronizeInvoke dispClass) && (dispClass.InvokeRequired))
					{
						dispClass.Invoke(handler, args);
					}
					else
					{
						// Otherwise try to dispatch to each under the Dispatcher
						if (Application.Current != null)
						{
							Application.Current.Dispatcher.Invoke(handler, args);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the reference to parent control.
		/// </summary>
		/// <typeparam name="T">Type of element wanted.</typeparam>
		/// <param name="child">Child elmement to search from.</param>
		/// <returns>The element itself or its first ancestor of type T.</returns>
		public static T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			//check we have a parent element
			if (child is T retVal)
			{
				return retVal;
			}

			//set the parent to the parent of the current control
			var parent = VisualTreeHelper.GetParent(child);

			//while we keep finding parents and it isn't our required type
			while (parent != null && !(parent is T))
			{
				//find the next parent
				parent = VisualTreeHelper.GetParent(parent);
			}

			//return the found element
			return parent as T;
		}


        /// <summary>
        /// Retrieves a reference to a control.
        /// </summary>
        /// <typeparam name="T">Type of element wanted.</typeparam>
        /// <param name="parent">Ancestor to search from.</param>
        /// <returns>The first element of type T that is a child.</returns>
		public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
			// Depth first: a child's whole subtree is searched before its later siblings, and the
			// first match wins.
			if (parent == null) return null;

			T childReturn = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            int count = 0;
            while (count < childrenCount && childReturn == null)
            {
                var child = VisualTreeHelper.GetChild(parent, count++);
                if (child as T == null)
                {
                    childReturn = FindChild<T>(child);
                }
                else
                {
                    childReturn = (T)child;
                }
            }
            return childReturn;
        }

		/// <summary>
		/// Retrieves a reference to all controls of a certain type.
		/// </summary>
		/// <typeparam name="T">Type of element wanted.</typeparam>
		/// <param name="parent">Ancestor to search from.</param>
		/// <returns>All descendant elements of type T.</returns>
		public static IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : DependencyObject
		{
			// Results are lazy and in pre-order. A match is yielded before matches nested inside
			// it, and the tree is walked only when enumerated.
			if (parent != null)
			{
				var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
				for (var i = 0; i < childrenCount; i++)
				{
					var child = VisualTreeHelper.GetChild(parent, i);                   
					if (child != null && child is T)
					{
						yield return (T)child;
					}
					foreach (var childOfChild in FindChildren<T>(child))
					{
						yield return childOfChild;
					}
				}
			}
		}

		/// <summary>
		/// Set the mouse cursor for an application to busy status.
		/// </summary>
		public static void SetBusyState()
        {
            SetBusyState(true);
        }

        /// <summary>
        /// Sets the Busy Cursor.
        /// </summary>
        /// <param name="busy">Indicates whether to set or remove the busy Cursor.</param>
        private static void SetBusyState(bool busy)
        {
            // Only transitions act, so repeated calls while busy change nothing.
            if (busy != isBusy)
            {
                isBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;

                if (isBusy)
                {
                    // A zero interval at ApplicationIdle priority ticks once the dispatcher has
                    // finished pending higher-priority work. This clears the wait cursor without
                    // an explicit call.
                    new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, dispatcherTimer_Tick, Application.Current.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Sets the mouse cursor back to normal status.
        /// </summary>
        /// <param name="sender">DispatcherTimer</param>
        /// <param name="e">Nothing</param>
        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            var dispatcherTimer = sender as DispatcherTimer;

            if (dispatcherTimer != null)
            {
                SetBusyState(false);
                // Stops the timer so the tick does not repeat.
                dispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// Shared static flag with no locking. Mouse.OverrideCursor belongs to the UI thread, so
        /// calls are made there.
        /// </summary>
        private static bool isBusy;
	}
}
