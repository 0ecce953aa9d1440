/*
 * Holds editable model data for an M21 setup: time-series items, 2D locations, a boundary
 * collection keyed by Id, grid file paths and result specifications. Every setter and list change
 * follows one pattern. It pushes an undo operation that replays the old value through the same
 * member, stores the new value, and raises a change notification only when undo recording is
 * enabled and no transaction is open. Items report changes upward through an
 * INotificationDelegator parent, and M21BoundaryList turns its own changes and its boundaries'
 * changes into BoundaryDataChanged events. Inside a transaction, PushTransactionEndNotification
 * defers one TransactionEnd notification until the transaction finishes.
 */
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using LANNOLOR.UndoRedoManager;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS;


namespace LANNOLOR.Flooding.DataModule.M21
{
    /// <summary>
    /// One time-series item with an undoable name, item type and decimal count. Changes are
    /// reported to Parent, and type descriptors are refreshed on refreshRoot, or on the item itself
    /// when refreshRoot is null.
    /// </summary>
    public class TSItemData : ITSItemData
    {
        /// <summary>
        /// Object whose type descriptor is refreshed after a change. It is read-only and set once
        /// in the constructor.
        /// </summary>
        private readonly object refreshRoot;
        private string _name;
        private eumItem _itemType;
        private int _noDecimal;

        /// <summary>
        /// Receives this item's change notifications. When it is null, FireDataChanged drops them
        /// without any error.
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
            private set;
        }

        [DisplayName("Location")]
        [Description("Location")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Equal values return early, so a no-op assignment produces no undo entry and no
                // notification.
                if (_name == value)
                {
                    return;
                }
                // The undo entry captures the old value before the field is overwritten. Replaying
                // it calls this setter again, so undo runs through the same recording and
                // notification path.
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item =>
                {
                    Name = item;

                }), _name, "");
                _name = value;
                // Notifications are suppressed while recording is disabled or a transaction is
                // open. Within a transaction, PushTransactionEndNotification sends a single
                // TransactionEnd notification instead of one per change.
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _name, "Name"));
                    TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
                }
            }
        }

        [DisplayName("Location")]
        [Description("Location")]
        public eumItem ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                if (_itemType == value)
                {
                    return;
                }
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<eumItem>(item =>
                {
                    ItemType = item;

                }), _itemType, "");
                _itemType = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _itemType, "ItemType"));
                    TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
                }
            }
        }

        public int NoDecimal
        {
            get
            {
                return _noDecimal;
            }
            set
            {
                if (_noDecimal == value)
                {
                    return;
                }
                // For example, changing 2 to 3 pushes an entry holding 2. Undoing calls this
                // setter with 2, which in turn pushes an entry holding 3.
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<int>(item =>
                {
                    NoDecimal = item;

                }), _noDecimal, "");
                _noDecimal = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _noDecimal, "NoDecimal"));
                    TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
                }
            }
        }

        /// <summary>
        /// An id that is not given is generated, as in Location2D.
        /// </summary>
        public TSItemData(INotificationDelegator parent, object refreshRoot, string id = null)
        {
            Parent = parent;
            this.refreshRoot = refreshRoot;

            // A null id gets a fresh GUID string, so Id is never null. A supplied id is kept
            // exactly as given.
            Id = id ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Requires an open transaction, because CurTransaction is dereferenced without a null
        /// check. The method pushes itself as the undo operation with the same info, so replaying
        /// that entry registers the end notification again. It then subscribes OnTransactionEnd to
        /// the current transaction.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(PushTransactionEndNotification), info, "");
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Raises one TransactionEnd notification with the event data, refreshes the descriptor and
        /// unsubscribes. As a result, each PushTransactionEndNotification call yields one
        /// notification. Unsubscribing reads CurTransaction again, so it detaches only from
        /// whichever transaction is current at that moment.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.TransactionEnd, e.Data);
            FireDataChanged(args);
            TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        private void FireDataChanged(FloodingDataChangedEventArgs args)
        {
            if (Parent != null)
            {
                Parent.FireDataContentChanged(this, args);
            }
        }
    }

    /// <summary>
    /// List of time-series items. CreateItemObj passes the list itself as parent, so item changes
    /// are reported to the list, and new items share the list's RefreshRoot.
    /// </summary>
    public class TSItemDataList : SimpleList<ITSItemData>
    {
        public TSItemDataList(INotificationDelegator parent, object refreshRoot) : base(parent, refreshRoot) { }
        public override ITSItemData CreateItemObj(string id = null)
        {
            return new TSItemData(this, RefreshRoot, id);
        }

    }

    /// <summary>
    /// Named point with undoable X and Y coordinates. It follows the same undo and notification
    /// pattern as TSItemData.
    /// </summary>
    [TypeConverter(typeof(UneditableExpandConvertor))]
    public class Location2D : ILocation2D
    {
        private readonly object refreshRoot;
        private string _name;
        private double _x;
        private double _y;

        [Browsable(false)]
        internal INotificationDelegator Parent
        {
            get;
            set;
        }

        [Browsable(false)]
        public string Id { get; private set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name == value)
                {
                    return;
                }

                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item =>
                {
                    Name = item;

                }), _name, "");

                _name = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _name, "Name"));
                    TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
                }
            }
        }

        public double X
        {
            get
            {
                return _x;

            }
            set
            {
                // Uses exact floating-point comparison. Because NaN never equals itself, assigning
                // NaN over NaN still records an undo entry and notifies.
                if (_x == value)
                {
                    return;
                }

                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<double>(item =>
                {
                    X = item;
                }), _x, "");

                _x = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _x, "X"));
                    TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
                }
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y == value)
                {
                    return;
                }

                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<double>(item =>
                {
                    Y = item;

                }), _y, "");

                _y = value;

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _y, "Y"));
                    TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
                }
            }
        }

        public Location2D(INotificationDelegator parent, object refreshRoot, string id = null)
        {
            Parent = parent;
            this.refreshRoot = refreshRoot;
            Id = id ?? Guid.NewGuid().ToString();
            // The parent must be a SimpleList<ILocation2D>: the cast throws for any other type,
            // and a null parent fails on the call. The default name is made unique in that list
            // with the prefix Location_. It is written to the field directly, so construction
            // produces no undo entry or notification.
            _name = ((SimpleList<ILocation2D>)parent).CreateUniqueName("Location_");
        }

        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(PushTransactionEndNotification), info, "");
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        private void OnTransactionEnd(object sender, UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            // Unlike TSItemData, these event args also carry this instance.
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.TransactionEnd, this, e.Data);
            FireDataChanged(args);
            TypeDescriptor.Refresh(refreshRoot != null ? refreshRoot : this);
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        private void FireDataChanged(FloodingDataChangedEventArgs args)
        {
            if (Parent != null)
            {
                Parent.FireDataContentChanged(this, args);
            }
        }

        /// <summary>
        /// Returns fixed text regardless of the name or coordinates, so every display of a location
        /// shows the same label.
        /// </summary>
        public override string ToString()
        {
            return "Point";
        }

    }
    /// <summary>
    /// Boundaries keyed by Id. Boundary changes arrive through FireDataContentChanged, and changes
    /// made to the list itself also trigger revalidation before BoundaryDataChanged is raised.
    /// </summary>
    public class M21BoundaryList : Dictionary<string, IM21Boundary>, IM21BoundaryList
    {
        /// <summary>
        /// This counter is static, so every list in the process shares it, and it is only ever
        /// incremented. For example, if one list advances it to 3, the next list starts naming at
        /// Boundary_3.
        /// </summary>
        private static int _nextBoundaryCount;

        public event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;


        /// <summary>
        /// Raised by CreateItemObj so that a handler can supply the initial from and to coordinates
        /// of a new boundary.
        /// </summary>
        public event EventHandler<M21BoundaryDefaultFromToEventArgs> BoundaryDefaultLocation;


        /// <summary>
        /// Rebuilt on every read. Each boundary with errors contributes, under its Id, the first
        /// entry of its own error dictionary. Boundaries without errors are left out, so an empty
        /// result means no boundary reported errors.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            get
            {
                var boundaryListValidity = new Dictionary<string, Dictionary<string, string>>();

                foreach (var boundary in Values)
                {
                    if (boundary.ValidationErrors.Count == 0)
                    {
                        boundaryListValidity.Remove(boundary.Id);
                    }
                    else
                    {
                        boundaryListValidity[boundary.Id] = boundary.ValidationErrors.First().Value;
                    }
                }

                return boundaryListValidity;
            }

        }

        /// <summary>
        /// Calls ValidateData on every boundary without stopping early. It returns false if any of
        /// those calls returned true and true otherwise, so an empty list gives true.
        /// </summary>
        public bool ValidateData()
        {
            var boundaryListValid = true;

            foreach (var boundary in Values)
            {
                if (boundary.ValidateData())
                {
                    boundaryListValid = false;
                }
            }

            return boundaryListValid;
        }


        /// <summary>
        /// Only builds the boundary and applies default coordinates. Adding it to the list is left
        /// to AddNew or AddBoundary.
        /// </summary>
        public IM21Boundary CreateItemObj(string id = null)
        {
            var boundary = new M21Boundary(this, id);

            if (BoundaryDefaultLocation != null)
            {
                // Handlers receive the boundary's current coordinates and may overwrite them in
                // args. The values are copied back only after every handler has run.
                M21BoundaryDefaultFromToEventArgs args = new M21BoundaryDefaultFromToEventArgs(boundary.FromX, boundary.FromY, boundary.ToX, boundary.ToY);
                BoundaryDefaultLocation(this, args);
                // The copy-back runs between BeginDisableUndoRecord and EndDisableUndoRecord, so
                // the setters run while IsDisableUndoRecord is set. In the setters shown in this
                // file, that flag also blocks change notifications.
                UndoRedoManager.UndoRedoManager.Instance().BeginDisableUndoRecord();
                boundary.FromX = args.FromX;
                boundary.FromY = args.FromY;
                boundary.ToX = args.ToX;
                boundary.ToY = args.ToY;
                UndoRedoManager.UndoRedoManager.Instance().EndDisableUndoRecord();
            }
            return boundary;
        }

        /// <summary>
        /// Starts at the shared counter and advances it until no boundary in this list has the
        /// name. For example, counter 0 with Boundary_0 and Boundary_1 present yields Boundary_2
        /// and leaves the counter at 2. The counter does not move past the returned name, so two
        /// calls without an add in between return the same name.
        /// </summary>
        internal string CreateUniqueName()
        {
            var nextBoundaryName = "Boundary_" + _nextBoundaryCount;
            while (Values.Any( value => value.Name == nextBoundaryName))
            {
                _nextBoundaryCount++;
                nextBoundaryName = "Boundary_" + _nextBoundaryCount;
            }

            return nextBoundaryName;

        }

        public bool IsUniqueName(string name)
        {
            return Values.All(value => value.Name != name);
        }

        /// <summary>
        /// Returns the first boundary with that name, or null when none matches.
        /// </summary>
        public IM21Boundary FindBounaryByName(string name)
        {
            return Values.FirstOrDefault(bnd => bnd.Name == name);
        }

        /// <summary>
        /// Creates a boundary with default coordinates and adds it with an undo entry, so undoing
        /// removes it again.
        /// </summary>
        public IM21Boundary AddNew()
        {
            var boundary = CreateItemObj();
            AddBoundary(boundary);
            return boundary;
        }

        /// <summary>
        /// The undo operation removes the boundary by Id. Dictionary.Add throws ArgumentException
        /// if a boundary with the same Id is already present.
        /// </summary>
        public void AddBoundary(IM21Boundary boundary)
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item =>
            {
                RemoveBoundary(item);

            }), boundary.Id, "");

            Add(boundary.Id, boundary);

            if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
            {
                FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Add, boundary));
            }
        }

        /// <summary>
        /// Returns false and pushes nothing when the id is absent. Otherwise the undo entry re-adds
        /// the same boundary instance through AddBoundary, and that add in turn pushes a removal by
        /// Id.
        /// </summary>
        public bool RemoveBoundary(string id)
        {
            bool removed = false;
            if (ContainsKey(id))
            {
                var boundary = this[id];

                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<IM21Boundary>(AddBoundary), boundary, "");

                removed = Remove(id);
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Remove, boundary));
                }
            }

            return removed;
        }

        /// <summary>
        /// Push the TransactionEndNotification to Undo-Redo stack.
        /// By calling this method, the FloodingDataChangedEventArgs with correct parameters will be packed when the transaction finished. 
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            // As in the item classes, CurTransaction must be non-null here, and pushing this
            // method itself means the notification is set up again whenever the entry is replayed.
            UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(PushTransactionEndNotification), info, "");
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Routes through FireDataContentChanged with this list as sender. A TransactionEnd
        /// therefore revalidates every boundary before subscribers receive the event.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.TransactionEnd, this, e.Data);
            FireDataContentChanged(this, args);
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        /// <summary>
        /// Does nothing when BoundaryDataChanged has no subscribers, and in that case the
        /// validation step is skipped too.
        /// </summary>
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            if (BoundaryDataChanged != null)
            {
                // Changes made to the list itself pass through unchanged. Changes from a boundary
                // are wrapped as InstanceMemberSet with the sender and its Id, so the sender must
                // implement IHasId or the cast throws.
                if (ReferenceEquals(sender, this))
                {
                    UpdateValidations(args);
                    BoundaryDataChanged(this, args);
                }
                else
                {
                    var argsUp = new FloodingDataChangedEventArgs(FloodingDataChangedAction.InstanceMemberSet, sender, ((IHasId)sender).Id, args);
                    BoundaryDataChanged(this, argsUp);
                }
            }
        }

        /// <summary>
        /// Add validates only the new boundary, and TransactionEnd validates the whole list. Remove
        /// and every other action trigger no validation.
        /// </summary>
        private void UpdateValidations(FloodingDataChangedEventArgs args)
        {
            switch (args.Action)
            {
                case FloodingDataChangedAction.Add:
                    ((IM21Boundary)args.AffectedInstanceInfo.Instance).ValidateData();
                    break;
                case FloodingDataChangedAction.TransactionEnd:
                    ValidateData();
                    break;
            }
        }
    }

    /// <summary>
    /// Root of the M21 parameters: two undoable grid file paths, plus the boundary list and result
    /// specification created in the constructor. Path changes go to DomainFilePathChanged rather
    /// than to a parent delegator, and no descriptor refresh happens here.
    /// </summary>
    public class M21ParamsContainer : IM21ParamsContainer
    {
        private string _gridFilePath;
        private string _fineGridFilePath;
        public string GridFilePath
        {
            get
            {
                return _gridFilePath;
            }
            set
            {
                if (_gridFilePath == value)
                {
                    return;
                }
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item =>
                {
                    GridFilePath = item;
                }), _gridFilePath, "");
                _gridFilePath = value;
                // Uses the same notification guard as the item classes. Inside a transaction no
                // path change is announced, and this class has no transaction-end hook of its own.
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDomainFilePathChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _gridFilePath, "GridFilePath"));
                }
            }
        }

        public string FineGridFilePath
        {
            get
            {
                return _fineGridFilePath;
            }
            set
            {
                if (_fineGridFilePath == value)
                {
                    return;
                }
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(item =>
                {
                    FineGridFilePath = item;
                }), _fineGridFilePath, "");
                _fineGridFilePath = value;
                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDomainFilePathChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, _fineGridFilePath, "FineGridFilePath"));
                }
            }
        }

        /// <summary>
        /// Both setters are private and only the constructor assigns them, so these instances stay
        /// the same for the container's lifetime.
        /// </summary>
        public IM21BoundaryList Boundaries { get; private set; }

        public IM21ResultSpec ResultSpec { get; private set; }

        public event EventHandler<FloodingDataChangedEventArgs> DomainFilePathChanged;

        public M21ParamsContainer()
        {
            ResultSpec = new M21ResultSpec();
            Boundaries = new M21BoundaryList();
        }

        /// <summary>
        /// Raises the event only when it has subscribers, passing the container as sender.
        /// </summary>
        public void FireDomainFilePathChanged(FloodingDataChangedEventArgs args)
        {
            if (DomainFilePathChanged != null)
            {
                DomainFilePathChanged(this, args);
            }
        }
    }

    /// <summary>
    /// Holds the result map and time-series lists. The constructor creates both with a null parent
    /// and a null refresh root, and the public setters allow either list to be replaced later.
    /// </summary>
    public class M21ResultSpec : IM21ResultSpec
    {
        public ISimpleList<IResult2DMap> Result2DMapList { get; set; }
        public ISimpleList<IResult2DTimeSeries> Result2DTimeSeriesList { get; set; }
        public M21ResultSpec()
        {
            Result2DMapList = new Result2DMapList(null, null);
            Result2DTimeSeriesList = new Result2DTimeSeriesList(null, null);
        }
    }
}
