/*
 * Holds the editable settings of one boundary and exposes them to a property grid through a
 * dynamic type descriptor, whose visible properties follow the chosen boundary type. Each property
 * setter records the old value with the shared undo/redo manager before assigning. Then, unless
 * undo recording is disabled or a transaction is open, it raises a change notification and
 * refreshes the descriptor. Changes made here, and those forwarded by the child location list, HD
 * source and QH curve, pass through FireDataContentChanged. That method revalidates the boundary
 * before handing the event to the parent. Validation stores messages in ValidationErrors under
 * this boundary's Id when a required file path is empty.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;
using System.ComponentModel;
using DynamicTypeDescriptor;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.M21
{
    public class M21Boundary : IM21Boundary
    {
        /// <summary>
        /// Descriptor installed on this instance in the constructor; the BndType, Format2 and
        /// Format3 setters use it to show or hide properties for this object alone, so it must
        /// exist before any of them runs.
        /// </summary>
        private readonly DynamicCustomTypeDescriptor _dctd;

        public M21Boundary(INotificationDelegator parent, string id = null)
        {
            Parent = parent;
            // A null id gets a fresh GUID string; this Id is the key under which ValidateData
            // stores the boundary's errors.
            Id = id ?? Guid.NewGuid().ToString();
            // The parent must be an M21BoundaryList: another delegator type throws an invalid
            // cast, and null throws on the method call. The name is written to the field directly,
            // so no undo entry or event is produced.
            _name = ((M21BoundaryList) parent).CreateUniqueName();
            // FireDataContentChanged recognises these three children by reference, and their
            // setters are private, so they stay the same instances for the object's lifetime.
            HDSource = new M2DHDSource(this, this);
            QHRelation = new M2DHDQHCurve(this, this);
            LocationList = new Location2DList(this, this);
            _validationErrors = new Dictionary<string, Dictionary<string, string>>();

            // The descriptor is installed after the children exist, and sorting of both properties
            // and categories is turned off.
            _dctd = ProviderInstaller.Install(this);
            _dctd.PropertySortOrder = CustomSortOrder.None;
            _dctd.CategorySortOrder = CustomSortOrder.None;

            // The three enum-typed properties get their drop-down entries from the domain strings
            // registered under the IM21Boundary interface name.
            CustomPropertyDescriptor prop = _dctd.GetProperty("BndType");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21Boundary).Name, prop);
            prop = _dctd.GetProperty("Format2");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21Boundary).Name, prop);
            prop = _dctd.GetProperty("Format3");
            DomainValueStrings.PopululateDomainDropDownList(typeof(IM21Boundary).Name, prop);
        }


        [Browsable(false)]
        public INotificationDelegator Parent { get; set; }

        [Browsable(false)]
        public string Id { get; private set; }


        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // An equal value returns early, so reassigning the same name adds no undo entry
                // and raises no event.
                if (_name == value) { return; }

                // The old value and a lambda that reassigns it through this same setter are pushed
                // before the field changes.
                UndoRedoManager.UndoRedoManager.Instance().Push(item => Name = item, _name);
                _name = value;

                // Notification and refresh are skipped while undo recording is disabled or a
                // transaction is open; batched changes can be announced once through
                // PushTransactionEndNotification.
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _name, "Name"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private bool _enable;
        /// <summary>
        /// Hidden from the grid by attribute; no code here makes it browsable.
        /// </summary>
        [Browsable(false)]
        public bool Enable
        {
            get { return _enable; }
            set
            {
                if (_enable == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => Enable = item, _enable);
                _enable = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _enable, "Enable"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private Boundary2DType _bndType;
        [DisplayName("Boundary type")]
        [Description("Boundary type")]
        public Boundary2DType BndType
        {
            get { return _bndType; }
            set
            {
                // Fields start at the enum's default value, so until a different type is assigned,
                // visibility comes only from the property attributes.
                if (_bndType == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => BndType = item, _bndType);
                _bndType = value;

                // Visibility is recomputed for every dependent property on each change. For
                // example, setting Weir shows the four line endpoints and QHRelation, and hides
                // SourceX/SourceY, HDSource, LocationList, Format2 and Format3.
                CustomPropertyDescriptor prop = _dctd.GetProperty("LocationList");
                prop.SetIsBrowsable(_bndType == Boundary2DType.AdvancedSource);

                prop = _dctd.GetProperty("FromX");
                // The line endpoints FromX, FromY, ToX and ToY show for every type except the two
                // source types.
                prop.SetIsBrowsable(_bndType != Boundary2DType.Source && _bndType != Boundary2DType.AdvancedSource);

                prop = _dctd.GetProperty("FromY");
                prop.SetIsBrowsable(_bndType != Boundary2DType.Source && _bndType != Boundary2DType.AdvancedSource);

                prop = _dctd.GetProperty("ToX");
                prop.SetIsBrowsable(_bndType != Boundary2DType.Source && _bndType != Boundary2DType.AdvancedSource);

                prop = _dctd.GetProperty("ToY");
                prop.SetIsBrowsable(_bndType != Boundary2DType.Source && _bndType != Boundary2DType.AdvancedSource);

                prop = _dctd.GetProperty("SourceX");
                prop.SetIsBrowsable(_bndType == Boundary2DType.Source);
                prop = _dctd.GetProperty("SourceY");
                prop.SetIsBrowsable(_bndType == Boundary2DType.Source);
                prop = _dctd.GetProperty("HDSource");
                // HDSource is shared by both source types. LocationList shows only for
                // AdvancedSource, and the single point SourceX/SourceY only for Source.
                prop.SetIsBrowsable(_bndType == Boundary2DType.Source || _bndType == Boundary2DType.AdvancedSource);

                prop = _dctd.GetProperty("QHRelation");
                prop.SetIsBrowsable(_bndType == Boundary2DType.Weir);

                // Format2 and Format3 each show only for their own boundary type. FilePath is not
                // touched here and keeps whatever visibility the last Format2 or Format3
                // assignment gave it.
                prop = _dctd.GetProperty("Format2");
                prop.SetIsBrowsable(_bndType == Boundary2DType.Constant);
                prop = _dctd.GetProperty("Format3");
                prop.SetIsBrowsable(_bndType == Boundary2DType.Type3);

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _bndType, "BndType"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }
        
        private double _fromX;
        [DisplayName("Start X")]
        [Description("Start X")]
        public double FromX
        {
            get { return _fromX; }
            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // adds an undo entry.
                if (_fromX == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => FromX = item, _fromX);
                _fromX = value;
                
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _fromX, "FromX"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _fromY;
        [DisplayName("Start Y")]
        [Description("Start Y")]
        public double FromY
        {
            get { return _fromY; }
            set
            {
                if (_fromY == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => FromY = item, _fromY);
                _fromY = value;
                
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _fromY, "FromY"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _toX;
        [DisplayName("End X")]
        [Description("End X")]
        public double ToX
        {
            get { return _toX; }
            set
            {
                if (_toX == value)
                {
                    return;
                }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => ToX = item, _toX);
                _toX = value;
                
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _toX, "ToX"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _toY;
        [DisplayName("End Y")]
        [Description("End Y")]
        public double ToY
        {
            get { return _toY; }
            set
            {
                if (_toY == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => ToY = item, _toY);
                _toY = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _toY, "ToY"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _sourceX;
        [DisplayName("Point source X")]
        [Description("Point source X")]
        public double SourceX
        {
            get { return _sourceX; }
            set
            {
                if (_sourceX == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => SourceX = item, _sourceX);
                _sourceX = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _sourceX, "SourceX"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _sourceY;
        [DisplayName("Point source Y")]
        [Description("Point source Y")]
        public double SourceY
        {
            get { return _sourceY; }
            set
            {
                if (_sourceY == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => SourceY = item, _sourceY);
                _sourceY = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _sourceY, "SourceY"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Starts hidden by attribute; the BndType setter makes it browsable only for
        /// AdvancedSource.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Location")]
        [Description("Location")]
        [PropertyStateFlags(PropertyFlags.ExpandIEnumerable)]
        public ISimpleList<ILocation2D> LocationList { get; private set; }

        /// <summary>
        /// Starts hidden; the BndType setter shows it for Source and AdvancedSource, and
        /// ValidateData checks its format and path for those types.
        /// </summary>
        [Browsable(false)]
        [DisplayName("HD source")]
        [Description("HD source")]
        public IM2DHDSource HDSource { get; private set; }

        /// <summary>
        /// Starts hidden; the BndType setter shows it only for Weir.
        /// </summary>
        [Browsable(false)]
        [DisplayName("QH relation")]
        [Description("QH relation")]
        [TypeConverter(typeof(UneditableExpandConvertor))]
        public IM2DHDQHCurve QHRelation { get; private set; }

        private FormatType _format2;
        [DisplayName("HD type")]
        [Description("HD type")]
        public FormatType Format2
        {
            get { return _format2; }
            set
            {
                if (_format2 == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => Format2 = item, _format2);
                _format2 = value;

                CustomPropertyDescriptor prop = _dctd.GetProperty("FilePath");
                // Any format whose underlying value is above zero shows FilePath, and zero hides
                // it. Format3's setter writes the same flag, so whichever of the two was assigned
                // last decides.
                prop.SetIsBrowsable(_format2 > 0);

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _format2, "Format2"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }


        private FormatType _format3;
        /// <summary>
        /// Starts hidden; the BndType setter shows it only for Type3.
        /// </summary>
        [DisplayName("HD type")]
        [Browsable(false)]
        [Description("HD type")]
        public FormatType Format3
        {
            get { return _format3; }
            set
            {
                if (_format3 == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => Format3 = item, _format3);
                _format3 = value;

                CustomPropertyDescriptor prop = _dctd.GetProperty("FilePath");
                prop.SetIsBrowsable(_format3 > 0);

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _format3, "Format3"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _constValue;
        [DisplayName("Constant value")]
        [Description("COnstant value")]
        public double ConstValue
        {
            get { return _constValue; }
            set
            {
                if (_constValue == value){  return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => ConstValue = item, _constValue);
                _constValue = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _constValue, "ConstValue"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Starts hidden and is shown by Format2 or Format3. ValidateData requires it for Constant
        /// and Type3 boundaries whose matching format is not Constant.
        /// </summary>
        private string _filePath;
        [DisplayName("File path")]
        [Browsable(false)]
        [Description("File path")]
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath == value) { return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => FilePath = item, _filePath);
                _filePath = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _filePath, "FilePath"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private int _itemNo;
        /// <summary>
        /// Read-only in the grid by attribute, but the setter is public and pushes undo entries
        /// like the others.
        /// </summary>
        [DisplayName("Item No.")]
        [Description("Item No.")]
        [ReadOnly(true)]
        public int ItemNo
        {
            get { return _itemNo; }
            set
            {
                if (_itemNo == value){ return; }

                UndoRedoManager.UndoRedoManager.Instance().Push(item => ItemNo = item, _itemNo);
                _itemNo = value;
                
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord &&
                    UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, _itemNo, "ItemNo"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }
        
        /// <summary>
        /// Pushes itself with the info text, in the same form the setters push their old value,
        /// then labels the current transaction and subscribes OnTransactionEnd. An open transaction
        /// is required, since CurTransaction is dereferenced without a null check.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {

            UndoRedoManager.UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);

            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Raises one Refresh event, passing the transaction info where the setters pass the
        /// property name, then unsubscribes so later transactions do not repeat it. The unsubscribe
        /// goes to whatever transaction is current at that moment.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Refresh, this, e.Data);
            FireDataContentChanged(this, args); TypeDescriptor.Refresh(this);

            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }


        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // Validation runs on every notification, own or forwarded from a child, so
            // ValidationErrors is current before the parent sees the event.
            ValidateData();
            // Own edits pass the original args to the parent unchanged.
            if (ReferenceEquals(sender, this))
            {
                Parent.FireDataContentChanged(this, args);
                return;
            }

            // Child changes are wrapped in a new Edit event that names the child and carries the
            // original args. A sender matching none of the three children leaves the member null
            // but is still forwarded.
            string changedMember = null;
            if (ReferenceEquals(sender, LocationList))
            {
                changedMember = "LocationList";
            }
            else if (ReferenceEquals(sender, HDSource))
            {
                changedMember = "HDSource";
            }
            else if (ReferenceEquals(sender, QHRelation))
            {
                changedMember = "QHRelation";
            }

            var e = new FloodingDataChangedEventArgs(FloodingDataChangedAction.Edit, sender, changedMember, args);
            Parent.FireDataContentChanged(this, e);
        }

        /// <summary>
        /// Maps a boundary Id to a map of field key to message. It is cleared on every validation,
        /// so it holds at most this boundary's single entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _validationErrors;
        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            get { return _validationErrors; }
        }
        /// <summary>
        /// Returns true when at least one error was found and false when the data is valid.
        /// Example: with BndType Constant, Format2 anything but Constant and FilePath null, one
        /// FilePath message is stored under Id and the result is true.
        /// </summary>
        public bool ValidateData()
        {
            // Clearing first drops errors from a previous type or format that no longer apply.
            ValidationErrors.Clear();

            var pErrorDescription = new Dictionary<string, string>();
            switch (_bndType)
            {
                case Boundary2DType.Constant:
                    if (_format2 != FormatType.Constant && string.IsNullOrEmpty(_filePath))
                    {
                        pErrorDescription.Add("FilePath", "A dfs file is required.");
                    }
                    break;
                case Boundary2DType.Type3:
                    if (_format3 != FormatType.Constant && string.IsNullOrEmpty(_filePath))
                    {
                        pErrorDescription.Add("FilePath", "A dfs file is required.");
                    }
                    break;
                case Boundary2DType.Source:
                case Boundary2DType.AdvancedSource:
                    // Source types check the child HDSource's own format and path, and report
                    // under HDSource_FilePath to tell it apart from the boundary's FilePath.
                    if (HDSource.Format != FormatType.Constant && string.IsNullOrEmpty(HDSource.FilePath))
                    {
                        pErrorDescription.Add("HDSource_FilePath", "A dfs file is required.");
                    }
                    break;
                // Other types, such as Weir, add no errors.
                default:
                    break;
            }

            // Only a failing boundary gets an entry, so an empty ValidationErrors means the last
            // validation passed.
            if (pErrorDescription.Count > 0)
            {
                ValidationErrors[Id] = pErrorDescription;
            }

            return pErrorDescription.Count > 0;
        }
    }
}
