/*
 * Keeps the flood model's boundaries in a dictionary keyed by boundary id, with a default closed
 * boundary (code 1) that is always present. New boundaries get codes and names from static
 * counters shared by every list instance, and each add or remove pushes its inverse onto the undo
 * manager. Change events fire right away only when undo recording is on and no transaction is
 * open. Otherwise, PushTransactionEndNotification defers a single notification to the end of the
 * transaction. UpdateBndLocations and SetBoundaryCodeToMesh move boundary codes between boundary
 * node locations and mesh node attributes, in either direction.
 */
using System;
using LANNOLOR.UndoRedoManager;
using System.Linq;
using System.Collections.Generic;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.Flooding.DataModule.M21FM
{

    public class M21FMBoundaryList : Dictionary<string, IM21FMBoundary>, IM21FMBoundaryList
    {
        /// <summary>
        /// Starts at 2 because code 1 belongs to the default closed boundary; it is only ever
        /// raised, never reset.
        /// </summary>
        static int _nextBoundaryCode = 2;
        private static int _nextBoundaryCount;
        /// <summary>
        /// Created once in the constructor; RemoveBoundary refuses its id and Clear puts it back,
        /// so the list never loses it.
        /// </summary>
        IM21FMBoundary _defaultClosedBnd;

        #region Notification

        public event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;

        #endregion

        #region Validation

        public Dictionary<string, Dictionary<string, string>> ValidationErrors
        {
            get
            {
                var retErrors = new Dictionary<string, Dictionary<string, string>>();
                // Only the first error entry of each invalid boundary is kept, keyed by the
                // boundary id.
                foreach (var m21FMBnd in Values)
                {
                    if (m21FMBnd.ValidationErrors.Count == 0)
                    {
                        retErrors.Remove(m21FMBnd.Id);
                        continue;
                    }
                    retErrors[m21FMBnd.Id] = m21FMBnd.ValidationErrors.First().Value;
                }
                return retErrors;
            }
        }

        public bool ValidateData()
        {
            bool result = true;
            foreach (var m21FMBnd in Values)
            {
                if (m21FMBnd.ValidateData())
                {
                    result = false;
                }
            }
            return result;
        }

        public Dictionary<string, List<string>> ValicationInfo { get; set; }
        #endregion

        #region Constructor
        public M21FMBoundaryList()
        {
            // Recording is disabled so building the default boundary leaves no undo entry to take
            // it away again.
            UndoRedoManager.UndoRedoManager.Instance().BeginDisableUndoRecord();
            _defaultClosedBnd = new M21FMBoundary(this, 1, null, null);
            _defaultClosedBnd.BndType = Boundary2DType.HorizontalClosedBoundary;
            _defaultClosedBnd.Name = "Default closed boundary";
            _defaultClosedBnd.Enable = true;
            Add(_defaultClosedBnd.Id, _defaultClosedBnd);
            UndoRedoManager.UndoRedoManager.Instance().EndDisableUndoRecord();
        }

        #endregion

        #region public method
        /// <summary>
        /// Does not add the boundary, so two calls with no add between them return the same code.
        /// Example: codes 1, 2 and 3 in use and the counter at 2 gives code 4.
        /// </summary>
        public IM21FMBoundary CreateItemObj(string id = null, int? bndCode = null)
        {
            if (!bndCode.HasValue)
            {
                UpdateNextBoundaryCode();
            }
            
            return new M21FMBoundary(this, bndCode ?? _nextBoundaryCode, null, id);
        }

        private void UpdateNextBoundaryCode()
        {
            while (Values.Any(value => value.BndCode == _nextBoundaryCode))
            {
                _nextBoundaryCode++;
            }
        }

        /// <summary>
        /// Example: with BoundaryFM_0 and BoundaryFM_1 taken and the counter at 0, it returns
        /// BoundaryFM_2 and leaves the counter at 2.
        /// </summary>
        internal string CreateUniqueName()
        {
            var nextBoundaryName = "BoundaryFM_" + _nextBoundaryCount;
            while (Values.Any(value => value.Name == nextBoundaryName))
            {
                _nextBoundaryCount++;
                nextBoundaryName = "BoundaryFM_" + _nextBoundaryCount;
            }
            return nextBoundaryName;
        }

        public bool IsUniqueName(string name)
        {
            return Values.All(value => value.Name != name);
        }

        public IM21FMBoundary FindBounaryByName(string name)
        {
            return Values.FirstOrDefault(bnd => bnd.Name == name);
        }

        public IM21FMBoundary AddNew(int? bndCode = null, IMeshNode[] location = null)
        {
            var newItem = CreateItemObj(null, bndCode);
            // Setting the location is not recorded on its own; AddBoundary records the whole add
            // as one undo step.
            UndoRedoManager.UndoRedoManager.Instance().BeginDisableUndoRecord();
            newItem.Location = location;

            UndoRedoManager.UndoRedoManager.Instance().EndDisableUndoRecord();

            AddBoundary(newItem);
            return newItem;
        }

        public void AddBoundary(IM21FMBoundary boundary)
        {
            // The undo entry removes by id; Dictionary.Add throws on a duplicate id after this
            // push.
            UndoRedoManager.UndoRedoManager.Instance().Push<string>(item => RemoveBoundary(item), boundary.Id,
                "");
            Add(boundary.Id, boundary);

            // Inside a transaction or with recording off, no event fires here; a transaction end
            // notification can report the change instead.
            if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
            {
                FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Add, boundary));
            }
        }

        public bool RemoveBoundary(string id)
        {
            bool result = false;
            // Missing ids and the default boundary return false, with no undo entry and no event.
            if (ContainsKey(id) && _defaultClosedBnd.Id != id)
            {
                var boundary = this[id];
                UndoRedoManager.UndoRedoManager.Instance().Push(AddBoundary, boundary,
                    "");
                result = Remove(id);

                if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireDataContentChanged(this, new FloodingDataChangedEventArgs(FloodingDataChangedAction.Remove, boundary));
                }
            }
            return result;
        }

        /// <summary>
        /// Hides the base Clear so the default boundary stays; it leaves no undo entry and fires no
        /// event.
        /// </summary>
        public void Clear()
        {
            base.Clear();
            Add(_defaultClosedBnd.Id, _defaultClosedBnd);
        }

        public void SetDefaultLandType(FMClosedType type)
        {
            _defaultClosedBnd.ClosedType = type;
        }

        public FMClosedType GetDefaultLandType()
        {
            return _defaultClosedBnd.ClosedType;
        }

        /// <summary>
        /// For each boundary, other than code 1, the first periphery ring with nodes carrying its
        /// code sets its Location.
        /// </summary>
        public void UpdateBndLocations(IMeshTopoData mesh)
        {
            List<IMeshNode> nodes;
            foreach (var bnd in Values)
            {
                var code = bnd.BndCode;
                if (code == 1)
                {
                    continue;
                }
                nodes = new List<IMeshNode>();
                foreach (var nodeBnd in mesh.MeshDomainPeripheryNodes)
                {
                    if (nodeBnd.Count == 0)
                    {
                        continue;
                    }
                    // If the ring does not start on this code, every matching node is taken in
                    // ring order.
                    if (nodeBnd[0].Attribute != code)
                    {
                        nodes.AddRange(nodeBnd.Where(meshNode => meshNode.Attribute == code));
                        if (nodes.Count <= 0)
                        {
                            continue;
                        }
                        bnd.Location = nodes.ToArray();
                        break;
                    }
                    int i;
                    for (i = 0; i < nodeBnd.Count; i++)
                    {
                        if (nodeBnd[i].Attribute != code)
                        {
                            break;
                        }
                        nodes.Add(nodeBnd[i]);
                    }
                    if (nodes.Count == nodeBnd.Count)
                    {
                        bnd.Location = nodes.ToArray();
                        break;
                    }
                    // A ring that starts inside the segment splits it, so the trailing run is put
                    // in front. Example: attributes 5,5,1,1,5 for code 5 give nodes 4,0,1.
                    for (int j = nodeBnd.Count - 1; j > 0; j--)
                    {
                        if (nodeBnd[j].Attribute != code)
                        {
                            break;
                        }
                        nodes.Insert(0, nodeBnd[j]);
                    }
                    if (nodes.Count > 0)
                    {
                        bnd.Location = nodes.ToArray();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Must run while a transaction is open. Pushing itself as the undo action registers the
        /// handler again when the transaction is undone or redone.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(PushTransactionEndNotification, info, "");
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }
        #endregion


        public void SetBoundaryCodeToMesh(IMeshTopoData meshTopoData)
        {
            // Every periphery node is reset to 1, the default closed code, before any boundary
            // codes are written.
            foreach (var domainNodes in meshTopoData.MeshDomainPeripheryNodes)
            {
                foreach (var node in domainNodes)
                {
                    node.Attribute = 1;
                }
            }
            foreach (var bnd in Values)
            {
                if (bnd.Location != null && bnd.BndType != Boundary2DType.MDU && bnd.BndType != Boundary2DType.Closed1D2D)
                {
                    var list = new List<IMeshNode>();
                    foreach (var bndNode in bnd.Location)
                    {
                        // If any location node is missing from the mesh, the whole boundary is
                        // skipped. Where boundaries share nodes, later ones overwrite earlier
                        // ones.
                        if (!meshTopoData.Nodes.ContainsKey(bndNode))
                        {
                            list.Clear();
                            break;
                        }
                        IMeshNode node = meshTopoData.Nodes[bndNode];
                        if (node.Attribute > 0)
                        {
                            list.Add(node);
                        }
                    }

                    foreach (var node in list)
                    {
                        node.Attribute = bnd.BndCode;
                    }
                }
            }
        }

        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.ArgInfoChange, this, e.Data);
            FireDataContentChanged(this, args);
            // Unsubscribing makes each registration fire only once.
            UndoRedoManager.UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            var handler = BoundaryDataChanged;
            if (handler != null)
            {
                // Validation runs only when someone listens. A sender other than the list must
                // implement IHasId, and its change is wrapped as SubItemChanged.
                if (ReferenceEquals(sender, this))
                {
                    UpdateValidations(args);
                    handler(this, args);
                }
                else
                {
                    var subargs = new FloodingDataChangedEventArgs(FloodingDataChangedAction.SubItemChanged, sender,
                        ((IHasId)sender).Id, args);
                    handler(this, subargs);
                }
            }
        }

        private void UpdateValidations(FloodingDataChangedEventArgs args)
        {
            switch (args.Action)
            {
                // An add validates just the new boundary; a transaction end validates them all;
                // other actions validate nothing.
                case FloodingDataChangedAction.Add:
                    ((IM21FMBoundary)args.AffectedInstanceInfo.Instance).ValidateData();
                    break;
                case FloodingDataChangedAction.ArgInfoChange:
                    ValidateData();
                    break;
                default:
                    return;
            }
        }

    }
}
