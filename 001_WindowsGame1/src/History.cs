/*
 * Keeps an undo/redo history of HistoryAction objects on two stacks. A newly recorded action goes
 * onto the undo stack and empties the redo stack. UndoClicked and RedoClicked move actions between
 * the stacks and call each action's Undo or Redo delegate. Every change raises HistoryChanged with
 * a snapshot of both stacks.
 */
using System;
using System.Collections.Generic;

namespace WindowsGame1
{
    public class History
    {
        protected Stack<HistoryAction> undoStack = new Stack<HistoryAction>();
        protected Stack<HistoryAction> redoStack = new Stack<HistoryAction>();

        public History()
        {
        }

        /// <summary>
        /// Undoes the count most recent actions, newest first. A null count runs no steps but still
        /// raises the event. Count must not exceed the undo stack size, because Pop on an empty
        /// stack throws.
        /// </summary>
        internal void UndoClicked(int? count)
        {
            for (int i = 0; i < count; ++i)
            {
                var action = undoStack.Pop();
                action.Undo();
                redoStack.Push(action);
            }
            HistoryChanged?.Invoke(null, new HistoryChangedEventArgs(this));
        }

        internal void RedoClicked(int? count)
        {
            for (int i = 0; i < count; ++i)
            {
                var action = redoStack.Pop();
                action.Redo();
                undoStack.Push(action);
            }
            HistoryChanged?.Invoke(null, new HistoryChangedEventArgs(this));
        }

        /// <summary>
        /// Runs the action's Redo delegate to perform it the first time, then records it.
        /// UserTookAction is for an action that has already been done.
        /// </summary>
        public void TakeAction(HistoryAction ha)
        {
            ha.Redo();
            UserTookAction(ha);
        }

        public void UserTookAction(HistoryAction ha)
        {
            redoStack.Clear();
            undoStack.Push(ha);
            HistoryChanged?.Invoke(null, new HistoryChangedEventArgs(this));
        }

        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
            HistoryChanged?.Invoke(null, new HistoryChangedEventArgs(this));
        }

        public event EventHandler<HistoryChangedEventArgs> HistoryChanged;

        public HistoryChangedEventArgs GetCountsAndActions()
        {
            return new HistoryChangedEventArgs(this);
        }

        public class HistoryChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The counts are copied now, but the action sequences are the live stacks, so they
            /// show later changes and list the newest action first.
            /// </summary>
            public HistoryChangedEventArgs(History h)
            {
                UndoCount = h.undoStack.Count;
                RedoCount = h.redoStack.Count;

                UndoActions = h.undoStack;
                RedoActions = h.redoStack;
            }
            public int UndoCount { get; }
            public int RedoCount { get; }

            public IEnumerable<HistoryAction> UndoActions { get; }
            public IEnumerable<HistoryAction> RedoActions { get; }

        }
    }

    public class HistoryAction
    {
        public string Description;

        public Action Undo;

        public Action Redo;
    }
}
