/*
 * Stores mesh arc points and polygon identifiers and keeps their containers consistent.
 * ArcPointList is a dictionary keyed by the point itself, and ArcPoint equality is by X and Y, so
 * one coordinate holds at most one point; a second map indexes the same points by Id. Points go
 * out and come back either as a PFS "POINTS" section (Save/Load) or as a flat space-separated
 * string (ToString/FromString). PolygonIdentifier setters record an undo step for each change and
 * report it through Parent; PolygonIdentifierList holds identifiers by Id, relays their
 * notifications upward and records undo steps for add, remove and clear.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using LANNOLOR.UndoRedoManager;
using GeoAPI.Geometries;
using UndoRedoManager_ = LANNOLOR.UndoRedoManager.UndoRedoManager;

#endregion

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
    /// <summary>
    /// This class defines a list of mesh arc points.
    /// </summary>
    public class ArcPointList : Dictionary<IArcPoint, IArcPoint>, IArcPointList
    {
        #region Private Fields

        /// <summary>
        /// Maps each point's Id to the point. Only this class's Add and Remove update it alongside
        /// the base dictionary, so points must enter and leave through them for ContainKey to stay
        /// correct.
        /// </summary>
        private readonly Dictionary<string, IArcPoint> _idKeyedMap;

        #endregion // Private Fields

        #region Construction

        /// <summary>
        /// Creates a new ArcPointList of mesh arc points.
        /// </summary>
        public ArcPointList()
        {
            _idKeyedMap = new Dictionary<string, IArcPoint>();
        }

        #endregion // Construction

        #region IArcPointList Members

        /// <summary>
        /// Adds a new arc point.
        /// </summary>
        /// <param name="attribute"></param>
        public void AddPoint(string id, IGeometry pointGeom, int attribute = 0)
        {
            // Bad input is dropped silently: an empty id, a null geometry or an id already in the
            // list returns without adding anything.
            if (string.IsNullOrEmpty(id) || pointGeom == null || _idKeyedMap.ContainsKey(id))
                return;

            // Lines and polygons are ignored; only geometries of point dimension go on to the cast
            // below.
            if (pointGeom.Dimension != Dimensions.Point)
                return;

            var point = (IPoint) pointGeom;
            // Points added from geometry are always marked as mesh nodes, and the attribute
            // becomes the boundary code A.
            var newPoint = new ArcPoint(id, attribute) {X = point.X, Y = point.Y, IsNode = true};

            // A point at an existing coordinate is skipped, because equality is by X and Y. The
            // Add below would otherwise throw.
            if (!ContainsKey(newPoint))
                Add(newPoint, newPoint);
        }

        /// <summary>
        /// Adds a new point.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(IArcPoint key, IArcPoint value)
        {
            // The base dictionary is filled first, so a duplicate coordinate throws there before
            // the id map takes the entry.
            base.Add(key, value);
            // The point's Id becomes a key here as well, which is what ContainKey searches.
            _idKeyedMap.Add(key.Id, key);
        }

        /// <summary>
        /// Removes a point.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(IArcPoint key)
        {
            
            // Dictionary.Remove returns false for a missing key without throwing, so removing an
            // unknown point leaves both maps unchanged. The result reports only the base
            // dictionary.
            _idKeyedMap.Remove(key.Id);
            return base.Remove(key);
        }

        /// <summary>
        /// Looks up by Id, whereas the inherited ContainsKey looks up by coordinates.
        /// </summary>
        public bool ContainKey(string id)
        {
            return _idKeyedMap.ContainsKey(id);
        }

        /// <summary>
        /// Adds a new arc point. 
        /// </summary>                                  
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>The new arc point.</returns>
        public IArcPoint AddNew(double x, double y)
        {
            // The new point gets a fresh GUID id, boundary code 0 and IsNode false. Dictionary.Add
            // throws ArgumentException if a point already sits at the same X and Y.
            var point = new ArcPoint {X = x, Y = y};
            Add(point, point);
            return point;
        }

        /// <summary>
        /// Saves this object.
        /// </summary>
        /// <param name="hFile"></param>
        public void Save(IntPtr hFile)
        {
            // Writes one POINT keyword per point in dictionary enumeration order, with fields
            // index, X, Y, Z, boundary code and node flag, inside a POINTS section.
            PFSDllWrapper.pfsAddSection(hFile, "POINTS");

            var i = 0;
            foreach (var kvPair in this)
            {
                var arcPoint = kvPair.Value;
                // Index is rewritten on every save to the point's position in this pass, so the
                // third point enumerated gets 2.
                arcPoint.Index = i++;
                PFSDllWrapper.pfsAddKeyword(hFile, "POINT", arcPoint.Index, arcPoint.X, arcPoint.Y, arcPoint.Z,
                    arcPoint.A,
                    arcPoint.IsNode);
            }
            PFSDllWrapper.pfsEndSection(hFile);
        }

        /// <summary>
        /// Updates this object.
        /// </summary>
        /// <param name="hTarget"></param>
        /// <param name="Map"></param>
        public void Load(IntPtr hTarget, Dictionary<int, ArcPoint> Map)
        {
            // Only the first POINTS section is read; if there is none, nothing is added and Map is
            // left unchanged.
            var hSecList = PFSDllWrapper.pfsSectionByNameNum(hTarget, "POINTS", 1);
            if (hSecList == IntPtr.Zero)
                return;

            // PFS keyword numbering is 1-based, hence the loop from 1 to the count inclusive.
            var noPoints = PFSDllWrapper.pfsGetNoKeywords(hSecList);
            for (var i = 1; i <= noPoints; i++)
            {
                var arcPoint = new ArcPoint();
                // Parameter 1 is the saved index. It is only used as the key into Map, not stored
                // in the point's Index.
                var pointId = PFSDllWrapper.pfsGetKeywordParam<int>(hSecList, "POINT", i, 1, 0);
                // Each default is the point's current value, so a missing parameter leaves the
                // coordinate at 0.
                arcPoint.X = PFSDllWrapper.pfsGetKeywordParam(hSecList, "POINT", i, 2, arcPoint.X);
                arcPoint.Y = PFSDllWrapper.pfsGetKeywordParam(hSecList, "POINT", i, 3, arcPoint.Y);
                arcPoint.Z = PFSDllWrapper.pfsGetKeywordParam(hSecList, "POINT", i, 4, arcPoint.Z);
                arcPoint.A = PFSDllWrapper.pfsGetKeywordParam(hSecList, "POINT", i, 5, 0);
                arcPoint.IsNode = PFSDllWrapper.pfsGetKeywordParam(hSecList, "POINT", i, 6, false);
                // The loaded point gets a new GUID id. Add throws on a repeated coordinate, and
                // Map.Add throws on a repeated saved index.
                Add(arcPoint, arcPoint);
                // Map lets the caller turn saved point indices back into the loaded point objects.
                Map.Add(pointId, arcPoint);
            }
        }

        #endregion

        public override string ToString()
        {
            var buffer = new StringBuilder();
            // The text is the count followed by six fields per point. For two points: "2 0 x y z a
            // n 1 x y z a n", with the node flag written as 0 or 1.
            buffer.Append(Count);
            var idx = 0;
            foreach (var item in this)
            {
                var value = item.Value;
                // Points are numbered by position as Save does, so ArcList.ToString can refer to
                // them by Index. FromString reads that field but does not use it.
                value.Index = idx++;
                // G20 writes the doubles with enough digits for FromString to read back the same
                // values.
                buffer.Append(string.Format(" {0} {1:G20} {2:G20} {3:G20} {4} {5}", value.Index, value.X, value.Y, value.Z, value.A, Convert.ToInt32(value.IsNode)));
            }
            return buffer.ToString();
        }

        public void FromString(string csMeshPointList)
        {
            // An empty string, or one with no space such as a bare "0", loads nothing.
            if (csMeshPointList.Length > 0 && csMeshPointList.Contains(" "))
            {
                var arr = csMeshPointList.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The first token is the count; point j then occupies tokens j*6+1 to j*6+6, so
                // for j = 1 these are tokens 7 to 12.
                var count = int.Parse(arr[0]);
                for (var j = 0; j < count; j++)
                {
                    // Each point takes its coordinates before it is added, because the list is keyed
                    // by position.
                    IArcPoint point = new ArcPoint();
                    var id = int.Parse(arr[j * 6 + 1]);
                    point.X = double.Parse(arr[j * 6 + 2]);
                    point.Y = double.Parse(arr[j * 6 + 3]);
                    point.Z = double.Parse(arr[j * 6 + 4]);
                    point.A = int.Parse(arr[j * 6 + 5]);
                    // Any nonzero flag reads as a node.
                    point.IsNode = Convert.ToBoolean(int.Parse(arr[j * 6 + 6]));
                    Add(point, point);
                }
            }
        }
    }

    /// <summary>
    /// Each property setter follows one pattern: it skips a value equal to the current one, pushes
    /// an undo action that calls the setter with the old value, stores the new value, and notifies
    /// the parent only when undo recording is on and no transaction is open. Changes made inside a
    /// transaction are reported once at its end through PushTransactionEndNotification.
    /// </summary>
    public class PolygonIdentifier : IComparable<PolygonIdentifier>, IPolygonIdentifier, IHasId, IHasName
    {
        #region IPolygonIdentifier Members

        /// <summary>
        ///	Gets/Sets the id of this polygon identifier
        /// </summary>
        [Browsable(false)]
        public string Id { get; set; }

        /// <summary>
        ///	Gets/Sets the parent item.
        /// </summary>
        [Browsable(false)]
        public INotificationDelegator Parent { get; set; }

        [DisplayName("Name")]
        [Description("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // Setting the same value records no undo step and raises no event.
                if (_name == value) 
                    return;
                // Undo record
                UndoRedoManager_.Instance().Push(item => Name = item, _name);
                _name = value;
                // Inside a transaction, or while recording is disabled, no per-property event is
                // raised.
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChanged, _name, "Name"));
                    // Makes property grids re-read this object's descriptors and show the new
                    // value.
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets the x coordinate of the middle point of this identifier.
        /// </summary>
        [Description("Pos X")]
        [DisplayName("Pos X")]
        public double X
        {
            get { return _x; }
            set
            {
                if (_x == value)
                    return;
                // Undoing runs this same setter with the old value, so the undo goes through the
                // same recording and notification path.
                UndoRedoManager_.Instance().Push(item => X = item, _x);
                _x = value;
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChanged, _x, "X"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets the y coordinate.
        /// </summary>
        [DisplayName("Pos Y")]
        [Description("Pos Y")]
        public double Y
        {
            get { return _y; }
            set
            {
                if (_y == value)
                    return;
                UndoRedoManager_.Instance().Push(item => Y = item, _y);
                _y = value;
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChanged, _y, "Y"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether this identifier uses local setting.
        /// </summary>
        [Description("Use local setting")]
        [DisplayName("Use local setting")]
        public bool UseLocalSetting
        {
            get { return _useLocalSetting; }
            set
            {
                if (_useLocalSetting == value)
                    return;
                UndoRedoManager_.Instance().Push(item => UseLocalSetting = item, _useLocalSetting);
                _useLocalSetting = value;
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChanged,
                        _useLocalSetting, "UseLocalSetting"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets the max area of this identifier.
        /// </summary>
        [Description("Local area max area")]
        [DisplayName("Local area max area")]
        public double LocalMaximumArea
        {
            get { return _localMaximumArea; }
            set
            {
                if (_localMaximumArea == value)
                    return;
                UndoRedoManager_.Instance().Push(item => LocalMaximumArea = item, _localMaximumArea);
                _localMaximumArea = value;
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChanged, _localMaximumArea, "LocalMaximumArea"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Gets/Sets the mesh type of this identifier.
        /// </summary>
        [Description("Mesh type")]
        [DisplayName("Mesh type")]
        public int MeshType
        {
            get { return _meshType; }
            set
            {
                if (_meshType == value)
                    return;
                UndoRedoManager_.Instance().Push(item => MeshType = item, _meshType);
                _meshType = value;
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueChanged, _meshType, "MeshType"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        [Browsable(false)]
        public IList<IArc> Arcs { get; private set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Backing fields for the undoable properties. The constructors write them directly, so
        /// building an identifier records no undo steps and raises no events.
        /// </summary>
        private double _x;
        private double _y;
        private bool _useLocalSetting;
        private double _localMaximumArea;
        private int _meshType;
        private string _name;

        #endregion // Private Fields

        /// <summary>
        /// With no parent set, notifications go nowhere until Parent is assigned; UseLocalSetting
        /// starts false here, unlike the other constructor.
        /// </summary>
        public PolygonIdentifier(string id = null)
        {
            Id = id ?? Guid.NewGuid().ToString();
            Arcs = new List<IArc>();
        }

        /// <summary>
        /// The id is stored exactly as passed, and UseLocalSetting starts true.
        /// </summary>
        public PolygonIdentifier(INotificationDelegator parent, string id, double x, double y, string name = null,
            int meshType = 0)
        {
            Parent = parent;
            Id = id;
            Arcs = new List<IArc>();

            _x = x;
            _y = y;
            _name = name;
            _meshType = meshType;
            _useLocalSetting = true;
        }

        public void PushTransactionEndNotification(string info = "Transaction")
        {
            // Pushing this method as its own undo action means that undoing the transaction
            // registers the end notification again.
            UndoRedoManager_.Instance().Push(PushTransactionEndNotification, info);
            // Needs an open transaction; CurTransaction is dereferenced without a null check.
            UndoRedoManager_.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager_.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        private void OnTransactionEnd(object sender, LANNOLOR.UndoRedoManager.Interface.UndoEventArgs<string> e)
        {
            // Raises one ValuesChanged event for the whole transaction, with the transaction info
            // as its data.
            FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValuesChanged, this, e.Data));
            TypeDescriptor.Refresh(this);
            // Unsubscribing makes the handler fire only once per registration.
            UndoRedoManager_.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        private void FireDataContentChanged(FloodingDataChangedEventArgs args)
        {
            // Without a parent the event is dropped.
            if (Parent != null)
            {
                Parent.FireDataContentChanged(this, args);
            }
        }
        #region Overrided Methods

        /// <summary>
        /// Determines whether this point is the same as the specified point.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Returns true if this point is the same as the specified one.</returns>
        public override bool Equals(object obj)
        {
            // Identity is by position only, so two identifiers with different ids at the same X
            // and Y are equal.
            var other = obj as PolygonIdentifier;
            if (other == null)
                return false;
            return X == other.X && Y == other.Y;
        }

        /// <summary>
        /// Gets the hash code of this point.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        /// <summary>
        /// Compares this point with another point.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(PolygonIdentifier other)
        {
            // Orders by X and then by Y; a null argument throws.
            return (X == other.X) ? Y.CompareTo(other.Y) : X.CompareTo(other.X);
        }

        #endregion // Overrided Methods
    }

    /// <summary>
    /// Identifiers are keyed by Id. Through INotificationDelegator, the list acts as the Parent of
    /// the identifiers it creates.
    /// </summary>
    public class PolygonIdentifierList : Dictionary<string, IPolygonIdentifier>, IPolygonIdentifierList, INotificationDelegator
    {
        #region IPolygonIdentifierList Members

        /// <summary>
        ///	Gets the parent area identifier manager.
        /// </summary>
        [Browsable(false)]
        public INotificationDelegator Parent { get; set; }

        #endregion
        #region Construction and Destruction

        public PolygonIdentifierList(INotificationDelegator parent)
        {
            Parent = parent;
        }

        #endregion // Construction and Destruction
        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            if (Parent != null)
            {
                // Events the list raises itself pass up unchanged. A child's event is wrapped as
                // ChildItemChanged carrying the child's Id, so the sender must implement IHasId or
                // the cast throws.
                if (Equals(sender) && sender == this)
                {
                    Parent.FireDataContentChanged(this, args);
                }
                else
                {
                    var newArgs = new FloodingDataChangedEventArgs(FloodingDataChangedAction.ChildItemChanged, sender, ((IHasId)sender).Id, args);
                    Parent.FireDataContentChanged(this, newArgs);
                }
            }
        }

        public void ClearAll()
        {
            // The backup holds the same identifier objects in a new list, so they survive Clear
            // and can be restored by the undo action.
            var backup = new PolygonIdentifierList(Parent);
            foreach (var item in Values)
            {
                backup.Add(item.Id, item);
            }
            // ClearAll records RestoreAll, and RestoreAll records ClearAll, so undo and redo
            // switch between the two.
            UndoRedoManager_.Instance().Push(item => RestoreAll(item), backup);
            Clear();
            if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
            {
                FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueCleared, this));
            }
        }

        private void RestoreAll(IPolygonIdentifierList identifierList)
        {
            UndoRedoManager_.Instance().Push(item => item.ClearAll(), this);
            foreach (var item in identifierList.Values)
            {
                // base.Add avoids the undo record that the list's own add path would push for each
                // item.
                base.Add(item.Id, item);
            }
            if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
            {
                FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueCleared, this));
            }
        }

        public IPolygonIdentifier AddIdentifier(string id, IPoint areaPoint)
        {
            if (string.IsNullOrEmpty(id) || areaPoint == null)
                return null;
            // The name uses the count before the add, so with three entries the new one is
            // "Polygon_3".
            var identifier = new PolygonIdentifier(this, id, areaPoint.X, areaPoint.Y, "Polygon_" + Count);
            return AddIdentifier(identifier);
        }
        private IPolygonIdentifier AddIdentifier(IPolygonIdentifier areaIdentifier)
        {
            // The undo action removes by id; RemoveIdentifier records AddIdentifier in turn, which
            // pairs add and remove for undo and redo.
            UndoRedoManager_.Instance().Push(item => RemoveIdentifier(item), areaIdentifier.Id);
            base.Add(areaIdentifier.Id, areaIdentifier);
            if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
            {
                FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueAdded, areaIdentifier));
            }
            return areaIdentifier;
        }

        public bool RemoveIdentifier(string id)
        {
            bool result = false;
            
            // An unknown id returns false and records nothing.
            if (ContainsKey(id))
            {
                var identifier = this[id];
                UndoRedoManager_.Instance().Push(item => AddIdentifier(item), identifier);
                result = Remove(id);
                if (!UndoRedoManager_.Instance().IsDisableUndoRecord && (UndoRedoManager_.Instance().CurTransaction == null))
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.ValueRemoved, identifier));
                }
            }
            return result;
        }

        public IPolygonIdentifier AddNew()
        {
            // Adds directly, with no undo record and no notification, unlike AddIdentifier.
            var newItem = new PolygonIdentifier {Parent = this};
            Add(newItem.Id, newItem);
            return newItem;
        }

        public string InterpolationToString()
        {
            var buffer = new StringBuilder();
            // Always returns "0 ".
            buffer.Append(0 + " ");
            return buffer.ToString();
        }
    }
}
