/*
 * Stores the settings of one HD source: a source type, a format, constant discharge, velocity and
 * direction values, a file path with three item numbers, and a connected source name. Every setter
 * follows one pattern. It skips equal values, pushes itself with the old value onto the shared
 * undo manager, and assigns. Only when recording is on and no transaction is open does it notify
 * Parent and refresh the grid. PushTransactionEndNotification and OnTransactionEnd replace the
 * skipped notifications with a single complex change when a transaction ends.
 */
using System.ComponentModel;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.M21
{
    using UndoRedoManager = LANNOLOR.UndoRedoManager.UndoRedoManager;

    [TypeConverter(typeof (UneditableExpandConvertor))]
    public class M2DHDSource : IM2DHDSource
    {
        /// <summary>
        /// May be null; FireDataContentChanged then drops notifications instead of forwarding them.
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        [DisplayName("HD type")]
        [Description("HD type")]
        [Browsable(false)]
        public BndSourceType SourceType
        {
            get { return _sourceType; }
            set
            {
                // Returning on equal values keeps no-op assignments out of the undo history and
                // sends no notification.
                if (_sourceType == value)
                    return;
                // Pushed before the assignment so the entry carries the previous value, which undo
                // hands back to this setter.
                UndoRedoManager.Instance().Push(item => SourceType = item, _sourceType);
                _sourceType = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _sourceType, "SourceType"));
                    // Unlike every other setter here, this one refreshes the source itself rather
                    // than _refreshRoot.
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// The drop-down values for this property are set up in the constructor from domain
        /// strings.
        /// </summary>
        public FormatType Format
        {
            get { return _format; }
            set
            {
                if (_format == value)
                    return;
                UndoRedoManager.Instance().Push(item => Format = item, _format);
                _format = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _format, "Format"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        /// <summary>
        /// The comparison is exact, so 0.1 + 0.2 does not match a stored 0.3, and such an
        /// assignment counts as a change and is recorded.
        /// </summary>
        public double DischargeConstValue
        {
            get { return _dischargeConstValue; }
            set
            {
                if (_dischargeConstValue == value)
                    return;
                UndoRedoManager.Instance().Push(item => DischargeConstValue = item, _dischargeConstValue);
                _dischargeConstValue = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _dischargeConstValue, "DischargeConstValue"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        /// <summary>
        /// String == compares contents, so assigning an equal string creates no undo entry. Null to
        /// null is also a no-op, and null is a valid stored value that undo can restore.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath == value)
                    return;
                UndoRedoManager.Instance().Push(item => FilePath = item, _filePath);
                _filePath = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _filePath, "FilePath"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        /// <summary>
        /// Stored as given with no range check; zero and negative numbers are accepted and recorded
        /// like any other.
        /// </summary>
        public int DisItemNo
        {
            get { return _disItemNo; }
            set
            {
                if (_disItemNo == value)
                    return;
                UndoRedoManager.Instance().Push(item => DisItemNo = item, _disItemNo);
                _disItemNo = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _disItemNo, "DisItemNo"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        public double VelocityConstValue
        {
            get { return _velocityConstValue; }
            set
            {
                if (_velocityConstValue == value)
                    return;
                UndoRedoManager.Instance().Push(item => VelocityConstValue = item, _velocityConstValue);
                _velocityConstValue = value;

                // The notification carries the new value and the property name, so listeners can
                // tell which property changed without comparing the whole object.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _velocityConstValue, "VelocityConstValue"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        public int VelItemNo
        {
            get { return _velItemNo; }
            set
            {
                if (_velItemNo == value)
                    return;
                // The lambda captures this source, so the undo entry keeps it reachable for as
                // long as the entry exists.
                UndoRedoManager.Instance().Push(item => VelItemNo = item, _velItemNo);
                _velItemNo = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _velItemNo, "VelItemNo"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        public double DirectionConstValue
        {
            get { return _directionConstValue; }
            set
            {
                if (_directionConstValue == value)
                    return;
                UndoRedoManager.Instance().Push(item => DirectionConstValue = item, _directionConstValue);
                _directionConstValue = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _directionConstValue, "DirectionConstValue"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        public int DirItemNo
        {
            get { return _dirItemNo; }
            set
            {
                if (_dirItemNo == value)
                    return;
                UndoRedoManager.Instance().Push(item => DirItemNo = item, _dirItemNo);
                _dirItemNo = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _dirItemNo, "DirItemNo"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        /// <summary>
        /// Stores the name as given; nothing here checks that it refers to an existing source.
        /// </summary>
        public string ConnectedSource
        {
            get { return _connectedSource; }
            set
            {
                if (_connectedSource == value)
                    return;
                UndoRedoManager.Instance().Push(item => ConnectedSource = item, _connectedSource);
                _connectedSource = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueChanged, _connectedSource, "ConnectedSource"));
                    TypeDescriptor.Refresh(_refreshRoot);
                }
            }
        }

        /// <summary>
        /// Refreshed by every setter except SourceType; OnTransactionEnd falls back to this source
        /// when it is null.
        /// </summary>
        private readonly object _refreshRoot;
        private BndSourceType _sourceType;
        private FormatType _format;
        private double _dischargeConstValue;
        private string _filePath;
        private int _disItemNo;
        private double _velocityConstValue;
        private int _velItemNo;
        private double _directionConstValue;
        private int _dirItemNo;
        private string _connectedSource;

        /// <summary>
        /// The dynamic descriptor is installed but not kept, so only the Format drop-down is set up
        /// and browsability cannot be changed later from this class.
        /// </summary>
        public M2DHDSource(INotificationDelegator parent, object refreshRoot)
        {
            Parent = parent;
            _refreshRoot = refreshRoot;
            DynamicTypeDescriptor.DynamicCustomTypeDescriptor dctd = DynamicTypeDescriptor.ProviderInstaller.Install(this);
            DynamicTypeDescriptor.CustomPropertyDescriptor cpd = dctd.GetProperty("Format");
            // Drop-down entries are looked up by the interface name IM2DHDSource.
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM2DHDSource).Name, cpd);
        }

        /// <summary>
        /// Needs an open transaction, since CurTransaction is dereferenced without a check. It
        /// records info as the transaction description, pushes itself with the same info as an undo
        /// action, and hooks OnTransactionEnd.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Fires once: after sending the complex change and refreshing, it detaches itself from
        /// CurTransaction.
        /// </summary>
        void OnTransactionEnd(object sender, LANNOLOR.UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            FloodingDataChangedEventArgs args =
                new FloodingDataChangedEventArgs(FloodingDataChangedAction.PropValueComplexChange, this, e.Data);
            FireDataContentChanged(args);
            TypeDescriptor.Refresh(_refreshRoot ?? this);
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        /// <summary>
        /// The only path by which this source's changes leave the object; the source is passed as
        /// sender.
        /// </summary>
        private void FireDataContentChanged(FloodingDataChangedEventArgs args)
        {
            if(Parent != null)
                Parent.FireDataContentChanged(this, args);
        }
    }
}
