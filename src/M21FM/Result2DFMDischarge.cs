/*
 * Holds the settings of one discharge result output (file path, period type, start and end time,
 * frequency and a list of 2D locations) and keeps them undoable and validated. The setters of
 * Name, FilePath, Period, StartTime, EndTime and Frequency do nothing when the value is unchanged.
 * Otherwise each pushes an undo entry that calls the same setter with the old value, then stores
 * the new value. It raises a change event only when undo recording is on and no transaction is
 * open. FireDataContentChanged revalidates before passing events from this object or its location
 * list to the parent. Inside a transaction, PushTransactionEndNotification arranges one Add
 * notification for when the transaction ends.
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
    public class Result2DFMDischarge : IResult2DFMDischarge
    {
        #region fields
        private string _name;
        private string _filePath;
        private PeriodType period;
        private DateTime _startTime;
        private DateTime _endTime;
        int _frequency;
        /// <summary>
        /// Validation messages keyed by this object's Id, then by property name; ValidateData
        /// clears and rebuilds it on every FireDataContentChanged call and leaves at most one entry
        /// in it.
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
        /// Identifies this item and is the outer key of ValidationErrors; the constructor sets it
        /// from its id argument or a new GUID string.
        /// </summary>
        [Browsable(false)]
        public string Id
        {
            get; set;
        }
        #endregion


        [Description("Name")]
        [DisplayName("Name")]
        public string Name
        {
            set
            {
                // Assigning the current value returns here, so it leaves no undo entry and raises
                // no event.
                if (_name == value)
                    return;
                // The undo entry replays this setter with the old name, so undoing runs through
                // the same equality check and notification path as a normal edit.
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item => { this.Name = item; })
                    , _name, "");

                _name = value;

                // While undo recording is disabled or a transaction is open, the event and refresh
                // are skipped; within a transaction one notification can be raised at its end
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

                // A null or empty path is accepted here; ValidateData flags it once the event path
                // runs.
                _filePath = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit,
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

        [Description("Period type")]
        [DisplayName("Period type")]
        public PeriodType Period
        {
            get
            {
                return period;
            }
            set
            {
                if (period == value)
                    return;
                UndoRedoManager.UndoRedoManager.Instance().Push((item => this.Period = item)
                    , period, "");

                // Switching Period decides whether ValidateData applies its start/end order rule.
                period = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this,
                       new FloodingDataChangedEventArgs(Interface.DataModule.FloodingDataChangedAction.Edit,
                       this.period, "Period", null));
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

                // No check against EndTime happens here; a start after the end is reported only by
                // ValidateData, and only when Period is PeriodType.Period.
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
        [Description("End time")]
        [DisplayName("End time")]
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

        /// <summary>
        /// The private setter means the list instance is fixed after construction; only its
        /// contents change.
        /// </summary>
        [DisplayName("Location")]
        [Description("Location")]
        [PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
        public ISimpleList<ILocation2D> LocationList
        {
            get; private set;
        }

        /// <summary>
        /// parent must be a non-null SimpleList&lt;IResult2DFMDischarge&gt;, because it is cast to
        /// that type to get a unique name. Another type throws InvalidCastException, and null
        /// throws NullReferenceException.
        /// </summary>
        public Result2DFMDischarge(INotificationDelegator parent, string id = null)
        {
            Parent = parent;
            Id = id ?? Guid.NewGuid().ToString();
            // Writing the field rather than Name sets the default name without an undo entry or
            // change event.
            _name = ((SimpleList<IResult2DFMDischarge>)parent).CreateUniqueName("Discharge_");
            LocationList = new Location2DList(this, this);
            // The two initial locations are added with undo recording disabled, so undo can't
            // remove them; the Begin and End calls must stay paired.
            UndoRedoManager.UndoRedoManager.Instance().BeginDisableUndoRecord();
            LocationList.AddNew();
            LocationList.AddNew();
            UndoRedoManager.UndoRedoManager.Instance().EndDisableUndoRecord();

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
            UndoRedoManager.UndoRedoManager.Instance().Push((PushTransactionEndNotification), info, "");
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
        /// from this object pass on unchanged. Events from LocationList are wrapped in an Edit for
        /// "LocationList" that carries the original args and are reported as coming from this
        /// object. Other senders, or a null Parent, only trigger validation.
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
                    FloodingDataChangedEventArgs e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit,
                        sender, "LocationList", args);
                    Parent.FireDataContentChanged(this, e);
                }
            }
        }
        public Dictionary<string, Dictionary<string, string>> ValidationErrors => _validationErrors;

        /// <summary>
        /// Returns true when at least one error was found, not when the data is valid. Example: an
        /// empty FilePath and Frequency 0 give two messages under this Id and return true.
        /// </summary>
        public bool ValidateData()
        {
            _validationErrors.Clear();
            Dictionary<string, string> parameterError = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(_filePath)) parameterError.Add("FilePath", "A dfs file is required.");
            if (_frequency <= 0) parameterError.Add("Frequency", "Frequency must be greater than 0.");
            if (period == PeriodType.Period && _startTime > _endTime)
                parameterError.Add("StartTime", "Start time can't be greater than end time.");

            // Only a failing item is stored, so an empty ValidationErrors means this item passed.
            if (parameterError.Count > 0)
                _validationErrors[Id] = parameterError;
            return parameterError.Count > 0;
        }
        #endregion
    }
}
