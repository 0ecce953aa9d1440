/*
 * Holds the settings of one 2D map result output: file path, item type list, an AD component,
 * content, extent, period, start and end time, frequency, flood/dry treatment and 2D locations.
 * Every public setter apart from those of Id and LocationList does nothing for an unchanged value.
 * Otherwise it pushes an undo entry that calls the same setter with the old value and stores the
 * new one. It raises a change event and descriptor refresh only when undo recording is on and no
 * transaction is open. FireDataContentChanged revalidates, then passes events from this object,
 * its location list or its item type list to the parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.DataModule.M21;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;
using LANNOLOR.UndoRedoManager.Interface;
using DynamicTypeDescriptor;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    public class Result2DFMMap : IResult2DFMMap
    {
        #region fields
        private string _name;
        private string _filePath;
        private ISimpleValueList<int> _itemTypes;
        private string _adComponent;
        private ContentType _content;
        private ExtentOption _extent;
        private PeriodType _period;
        private DateTime _startTime;
        private DateTime _endTime;
        int _frequency;
        private FloodDryTreatment _floodDryTreatment;
        /// <summary>
        /// Validation messages keyed by this object's Id, then by property name; ValidateData
        /// clears and refills it on every FireDataContentChanged call, so it holds at most one
        /// entry.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> _validationErrors;
        #endregion

        #region interface members
        /// <summary>
        /// Parent for notification delegator
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }
        /// <summary>
        /// Identifies this map and is the outer key of ValidationErrors; the constructor keeps a
        /// supplied id or creates a GUID string.
        /// </summary>
        [Browsable(false)]
        public string Id
        {
            get; set;
        }
        #endregion

        [DisplayName("Name")]
        [Description("Name")]
        public string Name
        {
            set
            {
                // Assigning the current name returns here, leaving no undo entry and raising no
                // event.
                if (_name == value)
                    return;
                // The undo entry replays this setter with the previous name, so undoing goes
                // through the same equality check and notification path as an ordinary edit.
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item => { this.Name = item; })
                    , _name, "");

                _name = value;

                // When undo recording is disabled or a transaction is open, no event or refresh
                // happens here; a transaction can instead get one Add notification at its end
                // through PushTransactionEndNotification.
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._name, "Name", null));
                    // TypeDescriptor.Refresh clears cached property information for this object
                    // and raises the Refreshed event, so bound property views re-read it.
                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _name;
            }
        }
        [DisplayName("File path")]
        [Description("File path")]

        public string FilePath
        {
            set
            {
                if (_filePath == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item => FilePath = item)
                    , _filePath, "");

                // A null or empty path is stored; ValidateData reports it as a missing dfs file
                // when the event path runs.
                _filePath = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._filePath, "FilePath", null)
                        );

                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _filePath;
            }
        }

        [Description("Item type")]
        [DisplayName("Item type")]
        public ISimpleValueList<int> ItemTypes
        {
            set
            {
                // Compared by reference: assigning a different list with the same numbers still
                // records undo and raises an event, while assigning the same instance does
                // nothing.
                if (ReferenceEquals(_itemTypes, value))
                    return;
                // The undo entry holds the previous list instance itself and puts it back through
                // this setter.
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.ItemTypes = item), _itemTypes, "");

                // After a replacement, FireDataContentChanged matches only the new list as a
                // sender, because it compares against this field; events from the old list are no
                // longer forwarded.
                _itemTypes = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._itemTypes, "ItemTypes", null)
                        );

                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _itemTypes;
            }
        }

        /// <summary>
        /// Hidden from property views by Browsable(false), yet changes to it are still undoable and
        /// reported like the other settings.
        /// </summary>
        [Browsable(false)]
        [DisplayName("AD component")]
        [Description("AD component")]
        public string ADComponent
        {
            set
            {
                if (_adComponent == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.ADComponent = item), _adComponent, "");

                _adComponent = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._adComponent, "ADComponent", null)
                        );

                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _adComponent;
            }
        }
        [DisplayName("Content type")]
        [Description("Content type")]
        public ContentType Content
        {
            set
            {
                // Enum values compare by value, so re-selecting the current content option records
                // nothing.
                if (_content == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.Content = item)
                    , _content, "");

                _content = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._content, "Content", null)
                        );

                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _content;
            }
        }
        [DisplayName("Extent type")]
        [Description("Extent type")]
        public ExtentOption Extent
        {
            set
            {
                // Re-selecting the current extent option returns here without an undo entry or
                // event.
                if (_extent == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.Extent = item)
                    , _extent, "");

                _extent = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._extent, "Extent", null)
                        );

                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _extent;
            }
        }

        [Description("Period type")]
        [DisplayName("Period type")]
        public PeriodType Period
        {
            get
            {
                return _period;
            }
            set
            {
                if (_period == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.Period = item)
                    , _period, "");

                // Switching Period decides whether ValidateData applies its start/end order rule.
                _period = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._period, "Period", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }
        [DisplayName("Start time")]
        [Description("Start time")]
        public DateTime StartTime
        {
            set
            {
                if (_startTime == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.StartTime = item)
                    , _startTime, "");

                // Nothing here compares with EndTime; a start later than the end is reported only
                // by ValidateData, and only when Period is PeriodType.Period.
                _startTime = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._startTime, "StartTime", null));
                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _startTime;
            }
        }
        [DisplayName("End time")]
        [Description("End time")]
        public DateTime EndTime
        {
            set
            {
                if (_endTime == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.EndTime = item)
                    , _endTime, "");

                // Equal start and end times pass validation, since only start greater than end is
                // rejected.
                _endTime = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._endTime, "EndTime", null));
                    TypeDescriptor.Refresh(this);
                }
            }
            get
            {
                return _endTime;
            }
        }

        [DisplayName("Frequency")]
        [Description("Frequency")]
        public int Frequency
        {
            get
            {
                return _frequency;
            }
            set
            {
                if (_frequency == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.Frequency = item)
                    , _frequency, "");

                // Zero or negative values are stored as given; ValidateData reports them as
                // errors.
                _frequency = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._frequency, "Frequency", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }
        
        [DisplayName("Flood dry treatment")]
        [Description("Flood dry treatment")]
        public FloodDryTreatment FloodDryTreatment
        {
            get
            {
                return _floodDryTreatment;
            }

            set
            {
                // Re-selecting the current flood/dry option returns here; ValidateData never
                // checks this setting.
                if (_floodDryTreatment == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.FloodDryTreatment = item)
                    , _floodDryTreatment, "");

                _floodDryTreatment = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this._floodDryTreatment, "FloodDryTreatment", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// The private setter means the list instance is fixed after construction, which
        /// FireDataContentChanged relies on when it matches the sender.
        /// </summary>
        [DisplayName("Location")]
        [Description("Location")]
        [PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
        public ISimpleList<ILocation2D> LocationList
        {
            get; private set;
        }
        /// <summary>
        /// parent must be a non-null SimpleList&lt;IResult2DFMMap&gt;, because it is cast to that
        /// type to get a unique name. Another type throws InvalidCastException, and null throws
        /// NullReferenceException.
        /// </summary>
        public Result2DFMMap(INotificationDelegator parent, string id = null)
        {
            Parent = parent;
            Id = id ?? Guid.NewGuid().ToString();
            // Writing the field rather than Name sets the default name without an undo entry or
            // change event.
            _name = ((SimpleList<IResult2DFMMap>)parent).CreateUniqueName("FMMap_");
            // Both lists receive this object; FireDataContentChanged recognises these exact
            // instances as senders and labels their events as ItemTypes or LocationList edits.
            _itemTypes = new SimpleValueList<int>(this, this);
            // No locations are added here, so the list starts empty.
            LocationList = new Location2DList(this, this);

            _startTime = DateTime.Now;
            _endTime = DateTime.Now;
            // Frequency 1 satisfies the frequency rule, while the empty file path still fails
            // validation.
            _frequency = 1;
            _validationErrors = new Dictionary<string, Dictionary<string, string>>();
        }

   
        #region undoRedo
        /// <summary>
        /// Must be called while a transaction is open, since CurTransaction is dereferenced. It
        /// records an undo entry that calls this method again with the same info, labels the
        /// transaction, and subscribes OnTransactionEnd.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(PushTransactionEndNotification), info, "");
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Raises Add with this object and the event's data, refreshes descriptors, then detaches
        /// itself from the current transaction's TransactionEnd event.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            FloodingDataChangedEventArgs args =
                new FloodingDataChangedEventArgs(FloodingDataChangedAction.Add, this, e.Data);
            FireDataContentChanged(this, args);
            TypeDescriptor.Refresh(this);
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }



        /// <summary>
        /// Validates first so ValidationErrors is current when the parent handles the event. Events
        /// from this object pass on unchanged. Events from either owned list are reported as coming
        /// from this object, as an Edit that carries the original args. Other senders, or a null
        /// Parent, only trigger validation.
        /// </summary>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            ValidateData();
            if (null != Parent)
            {
                if (ReferenceEquals(sender, this))
                    Parent.FireDataContentChanged(this, args);
                else if (ReferenceEquals(sender, LocationList))
                {
                    // Location list changes are wrapped as an Edit of "LocationList" around the
                    // list's own args.
                    FloodingDataChangedEventArgs e = new FloodingDataChangedEventArgs(
                        FloodingDataChangedAction.Edit, sender, "LocationList", args);
                    Parent.FireDataContentChanged(this, e);
                }
                else if (ReferenceEquals(sender, _itemTypes))
                {
                    // Item type list changes are wrapped as an Edit of "ItemTypes" around the
                    // list's own args.
                    FloodingDataChangedEventArgs e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit,
                        sender, "ItemTypes", args);
                    Parent.FireDataContentChanged(this, e);
                }
            }
        }

        public Dictionary<string, Dictionary<string, string>> ValidationErrors => _validationErrors;

        /// <summary>
        /// Returns true when at least one error was found, not when the data is valid. Example:
        /// FilePath set, Frequency 0 and Period PeriodType.Period with start after end give two
        /// messages under this Id and return true.
        /// </summary>
        public bool ValidateData()
        {
            _validationErrors.Clear();
            Dictionary<string, string> parameterError = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(_filePath)) parameterError.Add("FilePath", "A dfs file is required.");
            if (_frequency <= 0) parameterError.Add("Frequency", "Frequency must be greater than 0.");
            // Only FilePath, Frequency and the time order are checked; item types, AD component,
            // content, extent and flood/dry treatment are not validated here.
            if (_period == PeriodType.Period && _startTime > _endTime)
                parameterError.Add("StartTime", "Start time can't be greater than end time.");

            // Only a failing map is stored, so an empty ValidationErrors means this map passed.
            if (parameterError.Count > 0)
                _validationErrors[Id] = parameterError;
            return parameterError.Count > 0;
        }
        #endregion
    }
}
