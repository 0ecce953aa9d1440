/*
 * Holds one 2D time-series result definition: name, file path, period window, frequency, item
 * types and a list of 2D locations. Each setter pushes the previous value to the undo manager.
 * When recording is enabled and no transaction is open, the setter also revalidates and notifies
 * Parent through FireDataContentChanged. Within a transaction, PushTransactionEndNotification
 * arranges one BatchUpdate when it ends. It mirrors Result2DMap, but it has no content, extent or
 * AD component, starts with an empty location list and asks its parent for a name built from the
 * TS_ prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.Flooding.DataModule.M21
{
    using UndoRedoManager = global::LANNOLOR.UndoRedoManager.UndoRedoManager;

    public class Result2DTimeSeries : IResult2DTimeSeries
    {
        private string _name;
        private string _filePath;
        private PeriodType _period;
        private DateTime _startTime;
        private DateTime _endTime;
        private int _frequency;
        private ISimpleValueList<int> _itemTypes;
        /// <summary>
        /// Keyed by Id and cleared on every ValidateData call, so it never holds entries for other
        /// objects.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _validationErrors;

        /// <summary>
        /// Target of forwarded notifications; a null value stops forwarding but not validation. The
        /// constructor also casts it to SimpleList&lt;IResult2DTimeSeries&gt;, which fails for any
        /// other parent type.
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        [Browsable(false)]
        public string Id { get; private set; }

        /// <inheritdoc />
        [Description("Name")]
        [DisplayName("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // Returning early on an equal value keeps redundant assignments out of the undo
                // history and avoids an event.
                if (_name == value)
                    return;
                // The lambda routes the restore back through this setter, so an undo also triggers
                // the equality check and notification below.
                UndoRedoManager.Instance().Push(item => Name = item, _name);
                _name = value;
                // Notifications are suppressed while undo recording is disabled or a transaction
                // is open; inside a transaction the BatchUpdate from OnTransactionEnd stands in
                // for them.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _name, "Name"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("File path")]
        [Description("File path")]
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
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _filePath, "FilePath"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("Period type")]
        [Description("Period type")]
        public PeriodType Period
        {
            get { return _period; }
            set
            {
                if (_period == value)
                    return;
                UndoRedoManager.Instance().Push(item => Period = item, _period);
                _period = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _period, "Period"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("Start time")]
        [Description("Start time")]
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                // Equality here compares ticks only, ignoring DateTimeKind.
                if (_startTime == value)
                    return;
                UndoRedoManager.Instance().Push(item => StartTime = item, _startTime);
                _startTime = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _startTime, "StartTime"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [Description("End time")]
        [DisplayName("End time")]
        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                if (_endTime == value)
                    return;
                UndoRedoManager.Instance().Push(item => EndTime = item, _endTime);
                _endTime = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _endTime, "EndTime"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("Frequency")]
        [Description("Frequency")]
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                if (_frequency == value)
                    return;
                // A value of 0 or less is stored and pushed like any other, and only ValidateData
                // reports it.
                UndoRedoManager.Instance().Push(item => Frequency = item, _frequency);
                _frequency = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _frequency, "Frequency"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("Item type")]
        [Description("Item type")]
        public ISimpleValueList<int> ItemTypes
        {
            get { return _itemTypes; }
            set
            {
                // Reference comparison, since the static type is an interface: replacing the list
                // with an equal copy still records an undo step and raises an event.
                if (_itemTypes == value)
                    return;
                UndoRedoManager.Instance().Push(item => ItemTypes = item, _itemTypes);
                _itemTypes = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _itemTypes, "ItemTypes"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Gets the locations.
        /// </summary>
        /// <value>The locations.</value>
        [Description("Location")]
        [DynamicTypeDescriptor.PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
        [DisplayName("Location")]
        public ISimpleList<ILocation2D> LocationList { get; private set; }

        /// <summary>
        /// Fields are set directly, so construction leaves no undo entry and fires nothing. Unlike
        /// Result2DMap, no default locations are added.
        /// </summary>
        public Result2DTimeSeries(INotificationDelegator parent, string id = null)
        {
            Parent = parent;
            Id = id ?? Guid.NewGuid().ToString();
            // The parent must be a non-null SimpleList<IResult2DTimeSeries>; otherwise the cast or
            // the call throws.
            _name = ((SimpleList<IResult2DTimeSeries>)parent).CreateUniqueName("TS_");
            _itemTypes = new SimpleValueList<int>(this, this);
            LocationList = new Location2DList(this, this);
            _startTime = DateTime.Now;
            _endTime = DateTime.Now;
            _frequency = 1;
            // No validation runs at construction, so ValidationErrors is empty until the first
            // change passes through FireDataContentChanged.
            _validationErrors = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Requires an open transaction, since CurTransaction is used directly. The pushed entry
        /// replays this call with the same info, which hooks OnTransactionEnd again when that entry
        /// runs.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Sends one BatchUpdate carrying e.Data, refreshes descriptors, then detaches itself so
        /// the handler fires once per PushTransactionEndNotification call.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.BatchUpdate, this, e.Data);
            FireDataContentChanged(this, args);
            TypeDescriptor.Refresh(this);
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        /// <summary>
        /// Validation happens first even when Parent is null or the sender is unrecognized.
        /// </summary>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            ValidateData();
            if (Parent == null)
                return;

            // Only three senders are forwarded: this object as is, and LocationList or _itemTypes
            // wrapped as an Updated event that names the property and nests the original args.
            if (ReferenceEquals(sender, this))
                Parent.FireDataContentChanged(this, args);
            else if (ReferenceEquals(sender, LocationList))
            {
                var e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, sender, "LocationList",
                    args);
                Parent.FireDataContentChanged(this, e);
            }
            else if (ReferenceEquals(sender, _itemTypes))
            {
                var e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, sender, "ItemTypes", args);
                Parent.FireDataContentChanged(this, e);
            }
        }

        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            get { return _validationErrors; }
        }

        /// <summary>
        /// A true result means at least one error. For example, Period SpecifiedTime with StartTime
        /// one hour after EndTime adds a StartTime message and returns true even when FilePath and
        /// Frequency are fine.
        /// </summary>
        public bool ValidateData()
        {
            _validationErrors.Clear();
            var errs = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(_filePath))
                errs.Add("FilePath", "A dfs file is required.");

            if (_frequency <= 0)
                errs.Add("Frequency", "Frequency must be greater than 0.");

            if (_period == PeriodType.SpecifiedTime && _startTime > _endTime)
                errs.Add("StartTime", "Start time can't be greater than end time.");

            if (errs.Count > 0)
                _validationErrors[Id] = errs;

            return errs.Count > 0;
        }
    }
}
