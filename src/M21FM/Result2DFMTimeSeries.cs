/*
 * Holds the settings of one time-series result taken from a 2D FM result file: file path, period,
 * time window, frequency, flood/dry and interpolation options, item types and output locations.
 * Each property setter first hands the shared undo manager a lambda that reassigns the property,
 * together with the old value, and then stores the new value. It reports the change upward only
 * when undo recording is enabled and no transaction is open. Changes made inside a transaction
 * stay silent unless PushTransactionEndNotification hooks the transaction end to send one combined
 * notification. Every notification, whether from this object or from its two child lists,
 * revalidates the object before it is relayed to Parent.
 */
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.DataModule.M21;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace LANNOLOR.Flooding.DataModule.M21FM
{
	using UndoRedoManager = LANNOLOR.UndoRedoManager.UndoRedoManager;

	public class Result2DFMTimeSeries : IResult2DFMTimeSeries, INotificationDelegator, IValidatable, IHasId, IHasName
	{
		private string _name;
		private string _filePath;
		private PeriodType _period;
		private DateTime _startTime;
		private DateTime _endTime;
		private int _frequency;
		private FloodDryTreatment _floodDryTreatment;
		private InterpolationOption _interpolationOption;
		private ISimpleValueList<int> _itemTypes;

		/// <summary>
		/// Owner that receives relayed change notifications. When it is null,
		/// FireDataContentChanged still validates but passes nothing on.
		/// </summary>
		[Browsable(false)]
		internal INotificationDelegator Parent
		{
			get;
			set;
		}

		[Browsable(false)]
		public string Id
		{
			get;
			set;
		}

		[Description("Name")]
		[DisplayName("Name")]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if (this._name != value)
				{
					// The push happens before the field changes, so the recorded value is the old
					// name. Invoking the pushed lambda goes back through this setter.
					UndoRedoManager.Instance().Push<string>((string item) => this.Name = item, this._name, string.Empty);
					this._name = value;
					// Notification and refresh are skipped when undo recording is disabled or a
					// transaction is open. Inside a transaction, OnTransactionEnd reports the
					// changes once, but only if PushTransactionEndNotification was called.
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._name, "Name", null));
						// Drops cached property descriptors for this instance, so a bound property
						// grid rereads the values.
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("File path")]
		[DisplayName("File path")]
		public string FilePath
		{
			get
			{
				return this._filePath;
			}
			set
			{
				if (this._filePath != value)
				{
					UndoRedoManager.Instance().Push<string>((string item) => this.FilePath = item, this._filePath, string.Empty);
					this._filePath = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._filePath, "FilePath", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("Period type")]
		[DisplayName("Period type")]
		public PeriodType Period
		{
			get
			{
				return this._period;
			}
			set
			{
				if (this._period != value)
				{
					UndoRedoManager.Instance().Push<PeriodType>((PeriodType item) => this.Period = item, this._period, string.Empty);
					this._period = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._period, "Period", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("Start time")]
		[DisplayName("Start time")]
		public DateTime StartTime
		{
			get
			{
				return this._startTime;
			}
			set
			{
				// DateTime equality compares ticks only, so two values that differ only in Kind
				// count as equal and record no change.
				if (this._startTime != value)
				{
					UndoRedoManager.Instance().Push<DateTime>((DateTime item) => this.StartTime = item, this._startTime, string.Empty);
					this._startTime = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._startTime, "StartTime", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("End time")]
		[DisplayName("End time")]
		public DateTime EndTime
		{
			get
			{
				return this._endTime;
			}
			set
			{
				if (this._endTime != value)
				{
					UndoRedoManager.Instance().Push<DateTime>((DateTime item) => this.EndTime = item, this._endTime, string.Empty);
					this._endTime = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._endTime, "EndTime", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("Frequency")]
		[DisplayName("Frequency")]
		public int Frequency
		{
			get
			{
				return this._frequency;
			}
			set
			{
				if (this._frequency != value)
				{
					// Zero and negative values are accepted here. ValidateData then records a
					// Frequency error for them, for example after Frequency is set to 0.
					UndoRedoManager.Instance().Push<int>((int item) => this.Frequency = item, this._frequency, string.Empty);
					this._frequency = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._frequency, "Frequency", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("Flooding dry treatment")]
		[DisplayName("Flooding dry treatment")]
		public FloodDryTreatment FloodDryTreatment
		{
			get
			{
				return this._floodDryTreatment;
			}
			set
			{
				if (this._floodDryTreatment != value)
				{
					UndoRedoManager.Instance().Push<FloodDryTreatment>((FloodDryTreatment item) => this.FloodDryTreatment = item, this._floodDryTreatment, string.Empty);
					this._floodDryTreatment = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._floodDryTreatment, "FloodDryTreatment", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("Interpolatin")]
		[DisplayName("Interpolatin")]
		public InterpolationOption InterpolationOption
		{
			get
			{
				return this._interpolationOption;
			}
			set
			{
				if (this._interpolationOption != value)
				{
					UndoRedoManager.Instance().Push<InterpolationOption>((InterpolationOption item) => this.InterpolationOption = item, this._interpolationOption, string.Empty);
					this._interpolationOption = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._interpolationOption, "InterpolationOption", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		[Description("Item type")]
		[DisplayName("Item type")]
		public ISimpleValueList<int> ItemTypes
		{
			get
			{
				return this._itemTypes;
			}
			set
			{
				// Interface references compare by identity. Assigning a different list with the
				// same contents still records a change, while edits inside the current list arrive
				// through FireDataContentChanged instead.
				if (this._itemTypes != value)
				{
					UndoRedoManager.Instance().Push<ISimpleValueList<int>>((ISimpleValueList<int> item) => this.ItemTypes = item, this._itemTypes, string.Empty);
					this._itemTypes = value;
					if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
					{
						this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, this._itemTypes, "ItemTypes", null));
						TypeDescriptor.Refresh(this);
					}
				}
			}
		}

		/// <summary>
		/// Has no public setter. The constructor creates it once with this object passed in, and
		/// FireDataContentChanged recognizes it as a sender.
		/// </summary>
		[Description("Location")]
		[DisplayName("Location")]
		[DynamicTypeDescriptor.PropertyStateFlags(DynamicTypeDescriptor.PropertyFlags.ExpandIEnumerable)]
		public ISimpleList<ILocation2D> LocationList
		{
			get;
			private set;
		}

		/// <summary>
		/// Fields are assigned directly rather than through the setters, so construction pushes no
		/// undo entries and fires no notifications. A null id gets a fresh GUID string.
		/// </summary>
		public Result2DFMTimeSeries(INotificationDelegator parent, string id = null)
		{
			this.Parent = parent;
			this.Id = id ?? Guid.NewGuid().ToString();
			// Parent must be a SimpleList of IResult2DFMTimeSeries, such as
			// Result2DFMTimeSeriesList, or this cast throws InvalidCastException. The list is
			// asked for a unique name built from the FMTS_ prefix.
			this._name = ((SimpleList<IResult2DFMTimeSeries>)parent).CreateUniqueName("FMTS_");
			this._itemTypes = new SimpleValueList<int>(this, this);
			this.LocationList = new Location2DList(this, this);
			// Start and end both take the current clock time, so a new Custom period does not fail
			// the start-after-end check.
			this._startTime = DateTime.Now;
			this._endTime = DateTime.Now;
			this._validationErrors = new Dictionary<string, Dictionary<string, string>>();
		}

		/// <summary>
		/// Must be called while a transaction is open, because CurTransaction is dereferenced.
		/// Pushing a call to itself puts the same hook into the undo history, and subscribing
		/// OnTransactionEnd makes the end of the transaction send one Transaction notification.
		/// </summary>
		public void PushTransactionEndNotification(string info = "Transaction")
		{
			UndoRedoManager.Instance().Push<string>((string p) => this.PushTransactionEndNotification(p), info, string.Empty);
			UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
			UndoRedoManager.Instance().CurTransaction.TransactionEnd += this.OnTransactionEnd;
		}

		/// <summary>
		/// Sends this whole object as the changed value with the Transaction action, then refreshes
		/// the property grid once for all changes made in the transaction.
		/// </summary>
		private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
		{
			this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Transaction, this, e.Data, null));
			TypeDescriptor.Refresh(this);
			// Unsubscribes itself, so each registration produces a single notification.
			UndoRedoManager.Instance().CurTransaction.TransactionEnd -= this.OnTransactionEnd;
		}

		/// <summary>
		/// Validation runs on every notification, even when Parent is null, so ValidationErrors is
		/// rebuilt on each change.
		/// </summary>
		public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
		{
			this.ValidateData();
			if (this.Parent != null)
			{
				if (object.ReferenceEquals(sender, this))
				{
					this.Parent.FireDataContentChanged(this, args);
					return;
				}
				// A change from a child list is wrapped in an Update that names the property, with
				// the list's own args nested inside. Notifications from any other sender are
				// validated but not relayed.
				if (object.ReferenceEquals(sender, this.LocationList))
				{
					FloodingDataChangedEventArgs e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, sender, "LocationList", args);
					this.Parent.FireDataContentChanged(this, e);
					return;
				}
				// _itemTypes is read at call time. After ItemTypes is replaced, notifications from
				// the previous list match no branch and are dropped.
				if (object.ReferenceEquals(sender, this._itemTypes))
				{
					FloodingDataChangedEventArgs e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Update, sender, "ItemTypes", args);
					this.Parent.FireDataContentChanged(this, e);
				}
			}
		}
		/// <summary>
		/// Maps this object's Id to a map of property name to message. It holds at most one entry
		/// because ValidateData clears it first.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _validationErrors;

		public Dictionary<string, Dictionary<string, string>> ValidationErrors
		{
			get
			{
				return this._validationErrors;
			}
		}

		/// <summary>
		/// Returns true when at least one check fails. For example, an empty FilePath with
		/// Frequency 0 stores two messages, under FilePath and Frequency, beneath this Id and
		/// returns true.
		/// </summary>
		public bool ValidateData()
		{
			this._validationErrors.Clear();
			Dictionary<string, string> errors = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(this._filePath))
			{
				errors.Add("FilePath", "A dfs file is required.");
			}
			if (this._frequency <= 0)
			{
				errors.Add("Frequency", "Frequency must be greater than 0.");
			}
			// The time-window check applies only to Custom periods, and its message is filed under
			// StartTime.
			if (this._period == PeriodType.Custom && this._startTime > this._endTime)
			{
				errors.Add("StartTime", "Start time can't be greater than end time.");
			}
			// When there are no errors the Id is left out, so callers find an empty dictionary
			// rather than an empty inner map.
			if (errors.Count > 0)
			{
				this._validationErrors[this.Id] = errors;
			}
			return errors.Count > 0;
		}
	}
}
