/*
 * Keeps linear undo and redo history by listening to a stream of IUndoRedo commands while an
 * action runs or a named transaction is open. Do runs an action and gathers every command emitted
 * meanwhile into one composite, which it pushes onto the undo stack. StartTransaction keeps
 * gathering until StopTransaction pushes the composite, or until RollbackTransaction undoes it and
 * leaves no history. Undo and Redo move composites between the two stacks and do nothing while a
 * transaction or a Do call is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Lanmeno.Beltaro.Undo
{
    public class UndoController
    {
        // Instance fields
        private readonly IObservable<IUndoRedo> commands;
        private readonly Stack<IUndoRedo> undoStack;
        private readonly Stack<IUndoRedo> redoStack;
        private readonly object busyLock;
        /// <summary>
        /// The open composite; being non-null is what IsInTransaction tests.
        /// </summary>
        private UndoRedo transaction;
        private IDisposable transactionSubscription;

        /// <summary>
        /// Depth of running Do calls: above zero it makes IsBusy true, so an action cannot undo or
        /// redo, and above one it marks a nested call.
        /// </summary>
        private int doCounter;

        /// <summary>
        /// Create an instance of UndoController.
        /// </summary>
        /// <param name="commands">A stream of undo/redo commands that are executed by the application.</param>
        public UndoController(IObservable<IUndoRedo> commands)
        {
            this.commands = commands;
            this.undoStack = new Stack<IUndoRedo>();
            this.redoStack = new Stack<IUndoRedo>();
            this.busyLock = new object();
        }

        public bool IsInTransaction => transaction != null;
        public bool CanUndo => undoStack.Any() && !IsBusy;
        public bool CanRedo => redoStack.Any() && !IsBusy;
        private bool IsBusy => IsInTransaction || doCounter > 0;

        public void RollbackTransaction()
        {
            if (!IsInTransaction)
            {
                return;
            }

            // Reverses every command captured so far, last first, and the composite is never
            // pushed.
            transaction.Undo();
            transactionSubscription.Dispose();
            transactionSubscription = null;
            transaction = null;
        }

        public void StartTransaction(string displayName)
        {
            if (IsInTransaction)
            {
                throw new NotSupportedException("Multiple transactions are not supported.");
            }
            transaction = new UndoRedo(displayName);
            // Every command emitted from now on is appended until the subscription is disposed.
            transactionSubscription = commands.Subscribe(x => transaction.Add(x));
        }

        public void StopTransaction()
        {
            if (!IsInTransaction)
            {
                return;
            }
            transactionSubscription.Dispose();
            transactionSubscription = null;
            // A new change makes the redo entries no longer follow from the current state, so they
            // are dropped.
            redoStack.Clear();
            undoStack.Push(transaction);
            transaction = null;
        }

        public void Do(Action action)
        {
            lock (busyLock)
            {
                try
                {
                    // The count rises before the check, so a nested call sees two or more; the
                    // finally block keeps it balanced even if the action throws.
                    doCounter++;
                    // Record nothing separately if inside a transaction or this is a nested call.
                    if (IsInTransaction || doCounter > 1)
                    {
                        action();
                        return;
                    }

                    // If the action throws, nothing is pushed and the commands already captured
                    // stay applied.
                    var transaction = new UndoRedo();
                    using (commands.Subscribe(x => transaction.Add(x)))
                        action();
                    // An action that emits no commands still pushes an empty composite, and
                    // undoing or redoing it does nothing.
                    redoStack.Clear();
                    undoStack.Push(transaction);
                }
                finally
                {
                    doCounter--;
                }
            }
        }

        public void Undo()
        {
            lock (busyLock)
            {
                if (CanUndo)
                {
                    // For example, after Do A and Do B, Undo reverses B and moves it to the redo
                    // stack, and Redo replays B and moves it back.
                    var transaction = undoStack.Pop();
                    transaction.Undo();
                    redoStack.Push(transaction);
                }
            }
        }

        public void Redo()
        {
            lock (busyLock)
            {
                if (CanRedo)
                {
                    var transaction = redoStack.Pop();
                    transaction.Redo();
                    undoStack.Push(transaction);
                }
            }
        }

        public void Clear()
        {
            lock (busyLock)
            {
                undoStack.Clear();
                redoStack.Clear();
            }
        }
    }

    /// <summary>
    /// Groups the commands captured for one entry, replaying them in order on Redo and in reverse
    /// order on Undo.
    /// </summary>
    class UndoRedo : IUndoRedo
    {
        private readonly List<IUndoRedo> list = new List<IUndoRedo>();

        public UndoRedo(string displayName = "")
        {
            this.DisplayName = displayName;
        }

        public string DisplayName { get; }

        public void Add(IUndoRedo item)
        {
            list.Add(item);
        }

        public void Redo()
        {
            foreach (var item in list)
            {
                item.Redo();
            }
        }

        public void Undo()
        {
            // The LINQ Reverse returns a reversed sequence and leaves the list as it is, so for
            // commands a, b, c Undo runs c, b, a.
            foreach (var item in list.Reverse<IUndoRedo>())
            {
                item.Undo();
            }
        }
    }
}
