/*
 * Polls the UI controller's private undo controller once a second through reflection and mirrors
 * its undo stack and its undo, redo and unsaved-changes flags into bindable properties. The timer
 * raises Elapsed on a thread-pool thread, so each update is marshalled onto the WPF dispatcher.
 * Items are reconciled in place against each snapshot, not rebuilt. Polling runs from construction
 * until StopTimer is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using Lanmeno.IxnoTo.API;

namespace Lanmeno.IxnoTo.Process.Windows.UndoWindow.ViewModel
{
    public class UndoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Poll interval in milliseconds.
        /// </summary>
        private const int timerMilliseconds = 1000;

        private Timer undoTimer;
        private MainViewController controller;
        private bool canUndo;
        private bool canRedo;
        private bool hasUnsavedChanges;

        public UndoViewModel(MainViewController controller)
        {
            this.controller = controller;
            Items = new ObservableCollection<UndoModel>();

            // Elapsed fires on a thread-pool thread and repeats until StopTimer is called.
            undoTimer = new Timer(timerMilliseconds);
            undoTimer.Elapsed += undoTimer_Elapsed;
            undoTimer.Start();
        }

        public ObservableCollection<UndoModel> Items { get; set; }

        public bool CanUndo
        {
            get { return canUndo; }
            set { canUndo = value; OnPropertyChanged("CanUndo"); }
        }

        public bool CanRedo
        {
            get { return canRedo; }
            set { canRedo = value; OnPropertyChanged("CanRedo"); }
        }

        public bool HasUnsavedChanges
        {
            get { return hasUnsavedChanges; }
            set { hasUnsavedChanges = value; OnPropertyChanged("HasUnsavedChanges"); }
        }

        /// <summary>
        /// Without this call the timer keeps firing and keeps reading the controller.
        /// </summary>
        internal void StopTimer()
        {
            undoTimer.Stop();
        }

        private void undoTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Skips the tick when no WPF application is running, because its dispatcher is needed
            // below.
            if (Application.Current == null) return;

            // Reads the private undoController field; dynamic lets CanUndo and CanRedo be read
            // below without a compile-time type.
            dynamic undoController = typeof(UIController).GetField("undoController", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller.UIController);

            if (undoController == null)
            {
                // With no undo controller the list and every flag are reset, on the UI thread
                // because bound collections must change there.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Items.Clear();
                    CanUndo = false;
                    CanRedo = false;
                    HasUnsavedChanges = false;
                }));
                return;
            }

            var undoItems = undoController.GetType().GetField("undoStack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(undoController) as IEnumerable<object>;

            // Invoke blocks this timer thread until the UI update finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateUndoItems(undoItems.ToList());

                CanUndo = undoController.CanUndo;
                CanRedo = undoController.CanRedo;
                HasUnsavedChanges = controller.UIController.HasUnsavedChanges;
            }));
        }

        /// <summary>
        /// Items are matched to stack entries by comparing the hash code of Tag with that of the
        /// source object.
        /// </summary>
        private void UpdateUndoItems(List<object> undoItems)
        {
            // Remove items
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                // Walks backwards so that RemoveAt does not shift the indices still to be visited.
                if (!undoItems.Any(item => item.GetHashCode() == Items[i].Tag.GetHashCode()))
                {
                    Items.RemoveAt(i);
                }
            }

            // Add or move items
            for (int i = 0; i < undoItems.Count; i++)
            {
                // Example: with Items [A,B] and stack [C,A], B is removed first, then C is
                // inserted at 0 and A is already at 1.
                var itemInList = Items.FirstOrDefault(item => item.Tag.GetHashCode() == undoItems[i].GetHashCode());

                if (itemInList == null)
                {
                    // Doesn't exist, so add it
                    Items.Insert(i, new UndoRedoItemModel(undoItems[i]));
                }
                else
                {
                    // Already exists, so move it
                    var sourceIndex = Items.IndexOf(itemInList);
                    // Moving only when the position differs avoids needless Move notifications to
                    // bound views.
                    if (sourceIndex != i)
                    {
                        Items.Move(sourceIndex, i);
                    }
                }
            }
        }

        /// <summary>
        /// The property setters pass explicit names; CallerMemberName only fills the name when it
        /// is omitted.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
