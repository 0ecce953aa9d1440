/*
 * Holds the settings of one 2D map result entry: name, file path, item types, AD component,
 * content, extent, period window, frequency and a list of 2D locations. Every setter records the
 * old value with the undo manager and stores the new one. Outside a transaction, the setter then
 * raises FireDataContentChanged and refreshes the type descriptor. Inside a transaction,
 * PushTransactionEndNotification defers this to one BatchUpdate when the transaction ends.
 * FireDataContentChanged revalidates first, then forwards changes from this object and from its
 * two child lists to Parent.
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

    public class Result2DMap : IResult2DMap
    {
        private string _name;
        private string _filePath;
        private ISimpleValueList<int> _itemTypes;
        private string _adComponent;
        private ContentType _content;
        private ExtentOption _extent;
        private PeriodType period;
        private DateTime _startTime;
        private DateTime _endTime;
        private int _frequency;
        /// <summary>
        /// Rebuilt from scratch on each ValidateData call, so it holds at most one entry, keyed by
        /// this object's Id.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _validationErrors;

        /// <summary>
        /// Receives forwarded notifications. When it is null, FireDataContentChanged still
        /// validates but forwards nothing. The constructor casts it to
        /// SimpleList&lt;IResult2DMap&gt; to get the default name, so a parent of another type
        /// throws InvalidCastException there.
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        /// <summary>
        /// Set once in the constructor, from the caller or from a new GUID string, and used as the
        /// key in ValidationErrors.
        /// </summary>
        [Browsable(false)]
        public string Id { get; private set; }

        /// <inheritdoc />
        [Browsable(false)]
        [DisplayName("Name")]
        [Description("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // An equal value returns early, so assigning the same value again adds no undo
                // entry and raises no event.
                if (_name == value)
                    return;
                // The old value is pushed before the assignment. Undoing invokes the lambda with
                // that saved value, so the restore goes through this same setter, including its
                // equality check and notification.
                UndoRedoManager.Instance().Push(item => Name = item, _name);
                _name = value;
                // While recording is disabled or a transaction is open, no per-property event is
                // raised. In a transaction, listeners only hear of the change through the batch
                // event that PushTransactionEndNotification sets up.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _name, "Name"));
                    // TypeDescriptor.Refresh drops cached property information for this instance,
                    // so views bound to it re-read its properties.
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [Browsable(false)]
        [Description("File path")]
        [DisplayName("File path")]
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
        [Description("Item type")]
        [DisplayName("Item type")]
        [DynamicTypeDescriptor.PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
        public ISimpleValueList<int> ItemTypes
        {
            get { return _itemTypes; }
            set
            {
                // ISimpleValueList<int> is an interface, so == compares references: a different
                // list holding the same items still counts as a change.
                if (_itemTypes == value)
                    return;
                UndoRedoManager.Instance().Push(item => ItemTypes = item, _itemTypes);
                _itemTypes = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    // Once replaced, a list that was assigned earlier no longer matches _itemTypes
                    // in FireDataContentChanged, so its later notifications are not forwarded.
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _itemTypes, "ItemTypes"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("AD component")]
        [Browsable(false)]
        [Description("AD component")]
        public string ADComponent
        {
            get { return _adComponent; }
            set
            {
                if (_adComponent == value)
                    return;
                UndoRedoManager.Instance().Push(item => ADComponent = item, _adComponent);
                _adComponent = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _adComponent, "ADComponent"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [Description("Context type")]
        [DisplayName("Context type")]
        [Browsable(false)]
        public ContentType Content
        {
            get { return _content; }
            set
            {
                if (_content == value)
                    return;
                UndoRedoManager.Instance().Push(item => Content = item, _content);
                _content = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _content, "Content"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [DisplayName("Extent type")]
        [Description("Extent type")]
        public ExtentOption Extent
        {
            get { return _extent; }
            set
            {
                if (_extent == value)
                    return;
                UndoRedoManager.Instance().Push(item => Extent = item, _extent);
                _extent = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, _extent, "Extent"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <inheritdoc />
        [Description("Period type")]
        [DisplayName("Period type")]
        public PeriodType Period
        {
            get { return period; }
            set
            {
                if (period == value)
                    return;
                UndoRedoManager.Instance().Push(item => Period = item, period);
                period = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                        new FloodingDataChangedEventArgs(FloodingDataChangedAction.Updated, period, "Period"));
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
                // DateTime equality compares ticks and ignores Kind, so the same instant with a
                // different Kind is treated as no change.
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

        /// <summary>
        /// ValidateData requires a value above zero; the constructor starts it at 1.
        /// </summary>
        [Description("Frequency")]
        [DisplayName("Frequency")]
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                if (_frequency == value)
                    return;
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

        /// <summary>
        /// Gets the locations.
        /// </summary>
        /// <value>The locations.</value>
        [DisplayName("Location")]
        [Description("Location")]
        [DynamicTypeDescriptor.PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
        public ISimpleList<ILocation2D> LocationList { get; private set; }

        /// <summary>
        /// Sets the default state directly on the fields rather than through the setters, so
        /// nothing is pushed for undo and no event is raised. A null id produces a fresh GUID
        /// string.
        /// </summary>
        public Result2DMap(INotificationDelegator parent, string id = null)
        {
            Parent = parent;
            Id = id ?? Guid.NewGuid().ToString();
            // A null parent passes the cast but then throws NullReferenceException on this call,
            // so a parent list is required.
            _name = ((SimpleList<IResult2DMap>)parent).CreateUniqueName("Map_");
            // Both child lists get this object for both constructor arguments.
            // FireDataContentChanged recognizes their notifications by comparing the sender with
            // these exact instances.
            _itemTypes = new SimpleValueList<int>(this, this);
            LocationList = new Location2DList(this, this);
            // The two default locations are added inside a Begin/EndDisableUndoRecord bracket, the
            // mode in which the setters also skip their notifications. Result2DTimeSeries, by
            // contrast, starts with an empty location list.
            UndoRedoManager.Instance().BeginDisableUndoRecord();
            LocationList.AddNew();
            LocationList.AddNew();
            UndoRedoManager.Instance().EndDisableUndoRecord();
            _startTime = DateTime.Now;
            _endTime = DateTime.Now;
            _frequency = 1;
            // ValidateData is not run here, so ValidationErrors stays empty until the first
            // notification passes through FireDataContentChanged, even though _filePath is still
            // null.
            _validationErrors = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Must be called while a transaction is open, because CurTransaction is dereferenced
        /// without a null check. Pushing this method with info means the undo entry replays this
        /// call, which subscribes OnTransactionEnd again when that entry runs.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            // Each call adds one subscription, so two calls in the same transaction produce two
            // batch events.
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Raises a single BatchUpdate for the whole transaction, with this object as the value and
        /// e.Data as the detail. It then unsubscribes, so a later transaction only notifies if
        /// PushTransactionEndNotification is called again.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.BatchUpdate, this, e.Data);
            FireDataContentChanged(this, args);
            TypeDescriptor.Refresh(this);
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        /// <summary>
        /// Validation runs before the Parent check and regardless of sender, so ValidationErrors
        /// reflects the latest state even when nothing is forwarded.
        /// </summary>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            ValidateData();
            if (Parent == null)
                return;

            // Senders are matched by reference. This object's own events pass through unchanged.
            // Events from LocationList or _itemTypes are wrapped in an Updated event naming that
            // property, with the original args nested inside. Any other sender is validated only.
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

        /// <summary>
        /// Outer key is Id; the inner map goes from a property name (FilePath, Frequency or
        /// StartTime) to its message. The live dictionary is returned, so a caller sees it change
        /// on the next validation.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            get { return _validationErrors; }
        }

        /// <summary>
        /// Returns true when errors were found, not when the data is valid. For example, an empty
        /// FilePath and a Frequency of 0 give two entries under Id and return true, while a set
        /// FilePath with a Frequency of 1 and no time conflict leaves ValidationErrors empty and
        /// returns false.
        /// </summary>
        public bool ValidateData()
        {
            _validationErrors.Clear();
            var errs = new Dictionary<string, string>();
            // Null and the empty string both count as a missing file.
            if (string.IsNullOrEmpty(_filePath))
                errs.Add("FilePath", "A dfs file is required.");

            if (_frequency <= 0)
                errs.Add("Frequency", "Frequency must be greater than 0.");

            // Time order is only checked when Period is SpecifiedTime. Equal start and end pass,
            // and the message is filed under StartTime.
            if (period == PeriodType.SpecifiedTime && _startTime > _endTime)
                errs.Add("StartTime", "Start time can't be greater than end time.");

            if (errs.Count > 0)
                _validationErrors[Id] = errs;

            return errs.Count > 0;
        }
    }
}
