/*
 * Holds one curve point, a water level H and a discharge Q, with an id and a name. H and Q follow
 * the shared undo pattern: equal values are ignored and the old value is pushed before assignment.
 * The parent is notified and the grid refreshed only outside transactions with recording on.
 * PushTransactionEndNotification makes the end of a transaction send one complex change instead.
 */
using System;
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.M21
{
    using UndoRedoManager = LANNOLOR.UndoRedoManager.UndoRedoManager;

    public class QHValue : IQHValue, IHasId
    {
        /// <summary>
        /// Null is allowed; FireDataChanged then sends nothing.
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        [Browsable(false)]
        public string Id { get; private set; }

        [Browsable(false)]
        public string Name { get; set; }

        public double H
        {
            get { return _h; }
            set
            {
                if (_h == value)
                    return;
                UndoRedoManager.Instance().Push(item => H = item, _h);
                _h = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _h, "H"));
                    // Falls back to refreshing the point itself when no refresh root was given.
                    TypeDescriptor.Refresh(refreshRoot ?? this);
                }
            }
        }

        public double Q
        {
            get { return _q; }
            set
            {
                if (_q == value)
                    return;
                UndoRedoManager.Instance().Push(item => Q = item, _q);
                _q = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _q, "Q"));
                    TypeDescriptor.Refresh(refreshRoot ?? this);
                }
            }
        }

        private readonly object refreshRoot;
        private double _h;
        private double _q;

        public QHValue(INotificationDelegator parent, object refreshRoot, string id = null)
        {
            // Only a null id is replaced, so every point built without an id gets its own distinct
            // GUID.
            Id = id ?? Guid.NewGuid().ToString();
            Parent = parent;
            this.refreshRoot = refreshRoot;
        }

        /// <summary>
        /// Requires an open transaction. It hooks OnTransactionEnd, which unsubscribes after one
        /// call, so each call yields one complex change.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        private void OnTransactionEnd(object sender, LANNOLOR.UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            FloodingDataChangedEventArgs args =
                new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueComplexChange, this, e.Data);
            FireDataChanged(args);
            TypeDescriptor.Refresh(refreshRoot ?? this);
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        private void FireDataChanged(FloodingDataChangedEventArgs args)
        {
            if (Parent != null)
            {
                Parent.FireDataContentChanged(this, args);
            }
        }
    }
}
