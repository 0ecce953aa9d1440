/*
 * Holds three soft-start settings, each set through a property that records its old value with the
 * undo manager before changing it. A change notifies the parent at once unless undo recording is
 * off or a transaction is open. Inside a transaction, PushTransactionEndNotification subscribes a
 * handler, and that handler sends a single transaction notification when the transaction ends.
 */
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    using UndoRedoManager = LANNOLOR.UndoRedoManager.UndoRedoManager;

    public class BndSoftStart : IBndSoftStart
    {
        /// <summary>
        /// Object passed to TypeDescriptor.Refresh after a change; when it is null, this instance
        /// is refreshed instead.
        /// </summary>
        private readonly object _refreshRoot;
        private int _type;
        private double _timeInterval;
        private double _referenceValue;

        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        public int Type
        {
            get { return _type; }
            set
            {
                // Returning on an equal value keeps no-op assignments out of the undo history and
                // the notifications.
                if (_type == value)
                    return;
                // Records the old value together with a setter, so undoing assigns it back through
                // this same property.
                UndoRedoManager.Instance().Push(item => Type = item, _type);
                _type = value;

                // Inside a transaction or while recording is off, the change is silent; an open
                // transaction reports it later through OnTransactionEnd.
                if (!(UndoRedoManager.Instance().IsDisableUndoRecord || UndoRedoManager.Instance().CurTransaction != null))
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.EditItem, _type,
                        nameof(Type)));
                    TypeDescriptor.Refresh(_refreshRoot ?? this);
                }
            }
        }

        public double TimeInterval
        {
            get { return _timeInterval; }
            set
            {
                if (_timeInterval == value)
                    return;
                UndoRedoManager.Instance().Push(item => TimeInterval = item, _timeInterval);
                _timeInterval = value;

                if (!(UndoRedoManager.Instance().IsDisableUndoRecord || UndoRedoManager.Instance().CurTransaction != null))
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.EditItem, _timeInterval,
                        nameof(TimeInterval)));
                    TypeDescriptor.Refresh(_refreshRoot ?? this);
                }
            }
        }

        public double ReferenceValue
        {
            get { return _referenceValue; }
            set
            {
                if (_referenceValue == value)
                    return;
                UndoRedoManager.Instance().Push(item => ReferenceValue = item, _referenceValue);
                _referenceValue = value;

                if (!(UndoRedoManager.Instance().IsDisableUndoRecord || UndoRedoManager.Instance().CurTransaction != null))
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.EditItem,
                        _referenceValue,
                        nameof(ReferenceValue)));
                    TypeDescriptor.Refresh(_refreshRoot ?? this);
                }
            }
        }

        /// <summary>
        /// parent may be null, in which case changes are not forwarded anywhere.
        /// </summary>
        public BndSoftStart(INotificationDelegator parent, object refreshRoot)
        {
            Parent = parent;
            _refreshRoot = refreshRoot;
        }

        /// <summary>
        /// Expects an open transaction, since it uses CurTransaction right after the push. It
        /// pushes itself with info so the undo manager can replay this registration. It then labels
        /// the transaction and subscribes OnTransactionEnd to its end.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            // Sends one Transaction notification carrying the info string in place of the
            // per-property notifications suppressed during the transaction.
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Transaction, this, e.Data);
            FireDataChanged(args);
            TypeDescriptor.Refresh(_refreshRoot ?? this);
            // Unsubscribes so that each call to PushTransactionEndNotification yields exactly one
            // end notification.
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        private void FireDataChanged(FloodingDataChangedEventArgs args)
        {
            // Without a parent the change is applied but nobody is notified.
            if (Parent != null)
            {
                Parent.FireDataContentChanged(this, args);
            }
        }
    }
}
