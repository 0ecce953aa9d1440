// Stand-in for the LANNOLOR undo/redo manager library, which is not part of this project.
// It keeps undo and redo steps of recorded operations, groups the operations of an open
// transaction into one step and replays a step in reverse inside a transaction of its own.
using System;
using System.Collections.Generic;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.UndoRedoManager.Interface
{
    /// <summary>
    /// What the data container hands its host: undo, redo and transactions.
    /// </summary>
    public interface IUndoRedoManager
    {
        void Undo();
        void Redo();
        void StartTransaction(string info = "");
        void CommitTransaction();
    }

    public class UndoEventArgs<T> : EventArgs
    {
        public UndoEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}

namespace LANNOLOR.UndoRedoManager
{
    /// <summary>
    /// An operation that restores a recorded value.
    /// </summary>
    public delegate void UndoRedoOperation<T>(T data);

    /// <summary>
    /// One undo or redo step: the operations recorded in it, in the order they were pushed.
    /// </summary>
    public class Transaction
    {
        internal readonly List<Action> Operations = new List<Action>();

        public Transaction(string info)
        {
            TransactionInfo = info;
        }

        public string TransactionInfo { get; set; }

        public event EventHandler<UndoEventArgs<string>> TransactionEnd;

        internal void FireTransactionEnd()
        {
            var handler = TransactionEnd;
            if (handler != null)
            {
                handler(this, new UndoEventArgs<string>(TransactionInfo));
            }
        }
    }

    public class UndoRedoManager : IUndoRedoManager
    {
        private static readonly UndoRedoManager _instance = new UndoRedoManager();
        private readonly Stack<Transaction> _undoStack = new Stack<Transaction>();
        private readonly Stack<Transaction> _redoStack = new Stack<Transaction>();
        private int _disableCount;

        public static UndoRedoManager Instance()
        {
            return _instance;
        }

        public Transaction CurTransaction { get; private set; }

        public bool IsDisableUndoRecord
        {
            get { return _disableCount > 0; }
        }

        public void BeginDisableUndoRecord()
        {
            _disableCount++;
        }

        public void EndDisableUndoRecord()
        {
            _disableCount--;
        }

        /// <summary>
        /// Records an operation. It is dropped while recording is disabled, joins the open
        /// transaction, or else makes a step of its own.
        /// </summary>
        public void Push<T>(UndoRedoOperation<T> operation, T data, string info = "")
        {
            if (IsDisableUndoRecord)
            {
                return;
            }

            if (CurTransaction != null)
            {
                CurTransaction.Operations.Add(() => operation(data));
                return;
            }

            var step = new Transaction(info);
            step.Operations.Add(() => operation(data));
            _undoStack.Push(step);
            _redoStack.Clear();
        }

        public void StartTransaction(string info = "")
        {
            CurTransaction = new Transaction(info);
        }

        /// <summary>
        /// Ends the open transaction: TransactionEnd fires while it is still current, then it
        /// becomes one undo step if anything was recorded in it.
        /// </summary>
        public void CommitTransaction()
        {
            var transaction = CurTransaction;
            transaction.FireTransactionEnd();
            CurTransaction = null;
            if (transaction.Operations.Count > 0)
            {
                _undoStack.Push(transaction);
                _redoStack.Clear();
            }
        }

        public void Undo()
        {
            Replay(_undoStack, _redoStack);
        }

        public void Redo()
        {
            Replay(_redoStack, _undoStack);
        }

        /// <summary>
        /// Runs a step's operations in reverse inside a new transaction with the same info; what
        /// they push becomes the step that turns the replay back.
        /// </summary>
        private void Replay(Stack<Transaction> from, Stack<Transaction> to)
        {
            if (from.Count == 0)
            {
                return;
            }

            var step = from.Pop();
            var replay = new Transaction(step.TransactionInfo);
            CurTransaction = replay;
            for (int i = step.Operations.Count - 1; i >= 0; i--)
            {
                step.Operations[i]();
            }

            replay.FireTransactionEnd();
            CurTransaction = null;
            if (replay.Operations.Count > 0)
            {
                to.Push(replay);
            }
        }
    }
}
