/*
 * Holds the settings of one boundary condition and keeps a property grid, an undo stack and a
 * parent object in step with them. Almost every setter follows the same path: skip equal values,
 * push the old value with a lambda that re-enters the setter, store the new value, then notify the
 * parent and refresh the grid unless undo recording is disabled or a transaction is open. Setters
 * for the boundary type and the two format types also show or hide dependent properties through a
 * dynamic type descriptor. Notifications pass through FireDataContentChanged, which re-runs
 * ValidateData before forwarding. Changes reported by the nested objects are wrapped in an Edit
 * notification that names the matching property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.DataModule.M21;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;
using DynamicTypeDescriptor;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    using UndoRedoManager = LANNOLOR.UndoRedoManager.UndoRedoManager;

    /// <summary>
    /// A boundary condition for MIKE 21 FM.
    /// </summary>
    public class M21FMBoundary : IM21FMBoundary, INotificationDelegator, IValidatable, IHasId, IHasName
    {
        /// <summary>
        /// Dynamic descriptor installed by the constructor; the BndType, Format2 and Format3
        /// setters use it to switch other properties' grid visibility. It is null until
        /// construction reaches the install call, so those setters must not run earlier.
        /// </summary>
        private readonly DynamicCustomTypeDescriptor _dctd;

        #region Private properties

        /// <summary>
        /// Set only by the constructor and exposed through the read-only BndCode property.
        /// </summary>
        private readonly int _bndCode;
        private string _name;
        private bool _enable;
        private Boundary2DType _bndType;
        private double _sourceX;
        private double _sourceY;
        private IMeshNode[] _location;
        private FormatType _format2;
        private FormatType _format3;
        private FMClosedType _closedType;
        private double _constValue;
        private string _filePath;
        private int _itemNo;
        private FMInterpolationType _interpolationType;
        private FMInterpolationOrder _interpolationOrder;
        /// <summary>
        /// Outer key is this object's Id and inner key is a property name mapped to its message;
        /// ValidateData clears and refills it on every call.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _validationErrors;
        #endregion



        /// <summary>
        /// Parent.
        /// </summary>
        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }



        /// <summary>
        /// The unique Id of the data object.
        /// </summary>
        [Browsable(false)]
        public string Id { get; private set; }

        #region Implementation of IFMBoundary

        /// <summary>
        /// The name of the boundary.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // An equal value returns early, so a no-op assignment leaves no undo entry and
                // fires no notification.
                if (_name == value)
                    return;

                // The undo entry holds the old value and a lambda that assigns through this same
                // setter, so replaying it runs the guard, the undo push and the notification
                // again.
                UndoRedoManager.Instance().Push(item => Name = item, _name, string.Empty);

                _name = value;
                // Notification and grid refresh are skipped while undo recording is disabled or a
                // transaction is open; for grouped edits, PushTransactionEndNotification arranges
                // a single Refresh notification when the transaction ends.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _name, "Name", null));
                    // Makes property grids re-read the descriptors, so changed values and
                    // visibility show up.
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Boundary enable flag.
        /// </summary>
        public bool Enable
        {
            get { return _enable; }
            set
            {
                if (_enable == value)
                    return;

                UndoRedoManager.Instance().Push(item => Enable = item, _enable, string.Empty);

                _enable = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _enable, "Enable", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Boundary type.
        /// </summary>
        [DisplayName("Boundary type")]
        [Description("Boundary type")]
        public Boundary2DType BndType
        {
            get { return _bndType; }
            set
            {
                // The visibility changes below run even when the notification is suppressed, so
                // the descriptor is already correct when the next refresh happens.
                if (_bndType == value)
                    return;

                UndoRedoManager.Instance().Push(item => BndType = item, _bndType, string.Empty);                

                _bndType = value;

                // Example: choosing PointSource shows SourceX, SourceY and HDSource and hides
                // QHRelation, Format2, Format3 and ClosedType. Interval shows only HDSource from
                // this set. Until this setter first runs, visibility comes from the Browsable
                // attributes alone.
                var property = _dctd.GetProperty("SourceX");
                property.SetIsBrowsable(_bndType == Boundary2DType.PointSource);

                property = _dctd.GetProperty("SourceY");
                property.SetIsBrowsable(_bndType == Boundary2DType.PointSource);

                property = _dctd.GetProperty("HDSource");
                // PointSource and Interval share HDSource, matching ValidateData, which checks
                // HDSource's file for both types.
                property.SetIsBrowsable(_bndType == Boundary2DType.PointSource || _bndType == Boundary2DType.Interval);

                property = _dctd.GetProperty("QHRelation");
                property.SetIsBrowsable(_bndType == Boundary2DType.QH);

                property = _dctd.GetProperty("Format2");
                property.SetIsBrowsable(_bndType == Boundary2DType.Total);

                property = _dctd.GetProperty("Format3");
                property.SetIsBrowsable(_bndType == Boundary2DType.Specific);

                property = _dctd.GetProperty("ClosedType");
                property.SetIsBrowsable(_bndType == Boundary2DType.ClosedType);

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _bndType, "BndType", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// X-coordinate for point source.
        /// </summary>
        [DisplayName("Point source X")]
        [Description("Point source X")]
        public double SourceX
        {
            get { return _sourceX; }
            set
            {
                // Doubles are compared exactly, so any differing value, however small, counts as a
                // change and is recorded.
                if (_sourceX == value)
                    return;

                UndoRedoManager.Instance().Push(item => SourceX = item, _sourceX, string.Empty);

                _sourceX = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _sourceX, "SourceX", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Y-coordinate for point source.
        /// </summary>
        [DisplayName("Point source Y")]
        [Description("Point source Y")]
        public double SourceY
        {
            get { return _sourceY; }
            set
            {
                if (_sourceY == value)
                    return;

                UndoRedoManager.Instance().Push(item => SourceY = item, _sourceY, string.Empty);

                _sourceY = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _sourceY, "SourceY", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Location(s)
        /// Either one mesh node (point source) or a number of mesh nodes along the boundary.
        /// </summary>
        [Browsable(false)]
        public IMeshNode[] Location
        {
            get { return _location; }
            set
            {
                // Arrays are compared by reference. A new array holding the same nodes counts as a
                // change, while editing elements of the current array in place never passes
                // through this setter.
                if (_location == value)
                    return;

                // The undo entry keeps the old array reference, so later in-place edits to that
                // array also alter what an undo restores.
                UndoRedoManager.Instance().Push(item => Location = item, _location, string.Empty);

                _location = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _location, "Location", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Unique boundary code for M21FM type boundaries.
        /// </summary>
        [DisplayName("Boundary code")]
        [Description("Boundary code")]
        [ReadOnly(true)]
        public int BndCode { get { return _bndCode; } }

        /// <summary>
        /// Format type 2, total H.
        /// </summary>
        [DisplayName("HD type")]
        [Description("HD type")]
        public FormatType Format2
        {
            get { return _format2; }
            set
            {
                if (_format2 == value)
                    return;

                UndoRedoManager.Instance().Push(item => Format2 = item, _format2, string.Empty);

                _format2 = value;

                var property = _dctd.GetProperty("FilePath");
                // FilePath is shown for any format whose underlying enum value is above zero,
                // while InterpolationType is shown only for TimeSeries.
                property.SetIsBrowsable(_format2 > 0);

                property = _dctd.GetProperty("InterpolationType");
                property.SetIsBrowsable(_format2 == FormatType.TimeSeries);


                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _format2, "Format2", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Format type 3, specific H.
        /// </summary>
        [DisplayName("HD type")]
        [Description("HD type")]
        [Browsable(false)]
        public FormatType Format3
        {
            get { return _format3; }
            set
            {
                if (_format3 == value)
                    return;

                UndoRedoManager.Instance().Push(item => Format3 = item, _format3, string.Empty);

                _format3 = value;

                var property = _dctd.GetProperty("FilePath");
                // Format2 and Format3 both drive FilePath and InterpolationType visibility, so
                // whichever setter ran last decides it. Only Format3 controls InterpolationOrder,
                // which is shown for Space.
                property.SetIsBrowsable(_format3 > 0);

                property = _dctd.GetProperty("InterpolationType");
                property.SetIsBrowsable(_format3 == FormatType.TimeSeries);

                property = _dctd.GetProperty("InterpolationOrder");
                property.SetIsBrowsable(_format3 == FormatType.Space);

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _format3, "Format3", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Open or closed boundary condition type..
        /// </summary>
        [Browsable(false)]
        [DisplayName("HD type")]
        [Description("HD type")]
        public FMClosedType ClosedType
        {
            get { return _closedType; }
            set
            {
                if (_closedType == value)
                    return;

                UndoRedoManager.Instance().Push(item => ClosedType = item, _closedType, string.Empty);

                _closedType = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _closedType, "ClosedType", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Constant value to be used when H1 == H2.
        /// </summary>
        [DisplayName("Constant value")]
        [Description("COnstant value")]
        public double ConstValue
        {
            get { return _constValue; }
            set
            {
                if (_constValue == value)
                    return;

                UndoRedoManager.Instance().Push(item => ConstValue = item, _constValue, string.Empty);

                _constValue = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _constValue, "ConstValue", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Relative path to the dfs2 or dfs0 file.
        /// </summary>
        [Browsable(false)]
        [DisplayName("File path")]
        [Description("File path")]
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath == value)
                    return;

                UndoRedoManager.Instance().Push(item => FilePath = item, _filePath, string.Empty);

                _filePath = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _filePath, "FilePath", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// The item number in the dfs2 file (starting at 1 (and not at 0)).
        /// </summary>
        [DisplayName("Item No.")]
        [Description("Item No.")]
        [ReadOnly(true)]
        public int ItemNo
        {
            // The ReadOnly attribute only blocks editing in the property grid; code can still
            // assign through this setter with the usual undo and notification.
            get { return _itemNo; }
            set
            {
                if (_itemNo == value)
                    return;

                UndoRedoManager.Instance().Push(item => ItemNo = item, _itemNo, string.Empty);

                _itemNo = value;

                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _itemNo, "ItemNo", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Interpolation in time type.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Interpolation type (time)")]
        [Description("Interpolation type (time)")]
        public FMInterpolationType InterpolationType
        {
            get { return _interpolationType; }
            set
            {
                if (_interpolationType == value)
                    return;

                UndoRedoManager.Instance().Push(item => InterpolationType = item, _interpolationType, string.Empty);

                _interpolationType = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _interpolationType, "InterpolationType", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Interpolation order in space (only for Dfs2 files).
        /// </summary>
        [DisplayName("Interpolation order (space)")]
        [Description("Interpolation order (space)")]
        [Browsable(false)]
        public FMInterpolationOrder InterpolationOrder
        {
            get { return _interpolationOrder; }
            set
            {
                if (_interpolationOrder == value)
                    return;

                UndoRedoManager.Instance().Push(item => InterpolationOrder = item, _interpolationOrder, string.Empty);

                _interpolationOrder = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    this.FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _interpolationOrder, "InterpolationOrder", null));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Point source parameters.
        /// </summary>
        [DisplayName("Point source")]
        [Description("Point source")]
        [Browsable(false)]
        public IM2DHDSource HDSource { get; private set; }

        /// <summary>
        /// Q-H relationship.
        /// </summary>
        [DisplayName("QH relation")]
        [Browsable(false)]
        [Description("QH relation")]
        public IM2DHDQHCurve QHRelation { get; private set; }

        /// <summary>
        /// Soft start parameters.
        /// </summary>
        [DisplayName("Soft start")]
        [Description("Soft start")]
        public IBndSoftStart SoftStart { get; private set; }

        #endregion


        /// <summary>
        /// Construction.
        /// </summary>
        /// <param name="parent">owner</param>
        /// <param name="bndCode">Unique boundary code for M21FM type boundaries.</param>
        /// <param name="location">Location of boundary.</param>
        /// <param name="id">A unique Id. If NULL a new a GUID will be generated.</param>
        public M21FMBoundary(INotificationDelegator parent, int bndCode, IMeshNode[] location = null, string id = null)
        {
            // Parent is assigned first because all later notifications are forwarded to it.
            this.Parent = parent;
            // A supplied id is kept unchanged; only a null id gets a fresh GUID string.
            this.Id = id ?? Guid.NewGuid().ToString();
            // The parent must be an M21FMBoundaryList. Any other type throws InvalidCastException
            // here, and a null parent throws NullReferenceException on the call.
            _name = ((M21FMBoundaryList)parent).CreateUniqueName();
            
            // Fields are assigned directly rather than through setters, so construction records no
            // undo entries and fires no notifications, and the descriptor is not touched before it
            // exists.
            _location = location;
            _bndCode = bndCode;
            // Each nested object receives this boundary, and FireDataContentChanged recognizes
            // them by reference when they report changes.
            HDSource = new M2DHDSource(this, this);
            QHRelation = new M2DHDQHCurve(this, this);
            SoftStart = new BndSoftStart(this, this);
            // This dictionary must exist before any notification, because every call to
            // FireDataContentChanged starts with ValidateData.
            _validationErrors = new Dictionary<string, Dictionary<string, string>>();

            // The descriptor is installed last, after all backing state is set. Properties are
            // sorted ascending by name and categories descending by name.
            _dctd = DynamicTypeDescriptor.ProviderInstaller.Install(this);
            _dctd.PropertySortOrder = CustomSortOrder.AscendingByName;
            _dctd.CategorySortOrder = CustomSortOrder.DescendingByName;

            // The drop-down lists for the four enum-typed properties are filled from domain
            // strings keyed by the interface name. Format2 and Format3 are not given lists here.
            CustomPropertyDescriptor property = _dctd.GetProperty("BndType");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21FMBoundary).Name, property);

            property = _dctd.GetProperty("ClosedType");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21FMBoundary).Name, property);

            property = _dctd.GetProperty("InterpolationType");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21FMBoundary).Name, property);

            property = _dctd.GetProperty("InterpolationOrder");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21FMBoundary).Name, property);
        }



        #region Implementation of IUndoRedoAction

        /// <summary>
        /// Push a transaction end notification on the undo stack.
        /// This method is used by the OnTransactionEnd() method to make sure that the event is fired after undo and redo operations.
        /// </summary>
        /// <param name="info"></param>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            // Pushes this method itself as the undo action, so undoing or redoing the transaction
            // registers the end handler again. CurTransaction must already be open, or the next
            // line throws NullReferenceException.
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info, string.Empty);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Fire the FloodingDataChangedEventArgs event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTransactionEnd(object sender, LANNOLOR.UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            // The Refresh argument carries the whole boundary as its value and the transaction
            // info string in the property-name slot, following the argument order the setters use.
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Refresh, this, e.Data, null);
            this.FireDataContentChanged(this, args);
            TypeDescriptor.Refresh(this);

            // Unsubscribing makes the handler fire once per registration; the next
            // PushTransactionEndNotification or replay subscribes it again.
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        #endregion

        #region Implementation of INotificationDelegator



        /// <summary>
        /// This method is called by M21FMBoundary and its sub-objects to notify that a property has changed.
        /// </summary>
        /// <param name="sender">The object sending the notification.</param>
        /// <param name="args">Information about the changed property or refersh request.</param>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // Validation runs on every notification, whether it comes from this object's setters
            // or from a nested object.
            ValidateData();

            // This object's own changes are forwarded unchanged; anything else is wrapped so the
            // parent sees it as an edit of this boundary.
            if (ReferenceEquals(sender, this))
            {
                Parent.FireDataContentChanged(this, args);
            }
            else
            {
                // Example: when SoftStart reports a change, the parent receives Edit with
                // SoftStart as the value, "SoftStart" as the name and the original arguments
                // nested inside. A sender matching none of the four properties is forwarded with a
                // null name.
                string propertyName = null;
                if (ReferenceEquals(sender, this.Location)) propertyName = "Location";
                else if (ReferenceEquals(sender, this.SoftStart)) propertyName = "SoftStart";
                else if (ReferenceEquals(sender, this.HDSource)) propertyName = "HDSource";
                else if (ReferenceEquals(sender, this.QHRelation)) propertyName = "QHRelation";

                var newargs = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, sender, propertyName, args);
                Parent.FireDataContentChanged(this, newargs);
            }
        }
        #endregion

        #region Implementation of IValidatable

        /// <summary>
        /// Validation error dictionary where the outer key is the object ID and the inner key is the property name.
        /// It is the responsibility of the caller to clear the dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            get { return _validationErrors; }
        }

        /// <summary>
        /// Validate all data contained in this object.
        /// </summary>
        /// <returns>True if there are validation errors</returns>
        public bool ValidateData()
        {
            // The whole dictionary is cleared, not only this object's entry, so errors from a
            // previous run never linger.
            _validationErrors.Clear();
            var objErrors = new Dictionary<string, string>();

            // Only Total, Specific, PointSource and Interval are checked; every other boundary
            // type produces no errors. Example: Total with a non-Constant Format2 and an empty
            // FilePath adds a "FilePath" error.
            switch (_bndType)
            {
                case Boundary2DType.Total:  
                    if (_format2 != FormatType.Constant && string.IsNullOrEmpty(_filePath))
                        objErrors.Add("FilePath", "A dfs file is required.");
                    break;
                case Boundary2DType.Specific:  
                    if (_format3 != FormatType.Constant && string.IsNullOrEmpty(_filePath))
                        objErrors.Add("FilePath", "A dfs file is required.");
                    break;
                case Boundary2DType.PointSource:
                case Boundary2DType.Interval:
                    // The key names the nested HDSource file, so error lookups must use
                    // "HDSource_FilePath" rather than "FilePath".
                    if (HDSource.Format != FormatType.Constant && string.IsNullOrEmpty(HDSource.FilePath))
                        objErrors.Add("HDSource_FilePath", "A dfs file is required.");
                    break;
            }



            // An entry is added only when errors were found, so a valid boundary leaves the
            // dictionary empty, and the method returns true exactly when this object has errors.
            if (objErrors.Count > 0)
                _validationErrors[this.Id] = objErrors;

            return objErrors.Count > 0;
        }



        #endregion
    }
}
