/*
 * Keeps mesh arcs in a dictionary keyed by arc id and keeps the shared ArcPointList and each
 * point's Arcs back-reference list in step with it. Geometry calls to AddArc and UpdateArc turn a
 * line string or polygon into an Arc, reusing points already held in ArcPointList, and then pass
 * it to the private AddArc or UpdateArc, which link the points. Each of those private steps and
 * RemoveArc pushes its inverse onto the UndoRedoManager singleton and raises a change event
 * through Parent when no transaction is open. ToString and FromString write and read arcs as
 * space-separated integers that index into ArcPointList. ArcPointList must be assigned before any
 * add, update, remove or FromString call, because they all dereference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GeoAPI.Geometries;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
  /// <summary>
  /// Because this derives from Dictionary, the inherited Add and Remove change only the dictionary;
  /// only the AddArc, RemoveArc and UpdateArc paths keep point links, undo steps and events in
  /// step.
  /// </summary>
  public class ArcList : Dictionary<string, IArc>, IArcList
  {
    #region Properties

    /// <summary>
    /// Gets or sets the parent.
    /// </summary>
    /// <value>
    /// The parent.
    /// </value>
    public INotificationDelegator Parent { get; set; }

    /// <summary>
    /// Gets or sets the arc point list.
    /// </summary>
    /// <value>
    /// The arc point list.
    /// </value>
    public IArcPointList ArcPointList { get; set; }
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcList"/> class.
    /// </summary>
    /// <param name="parent">The parent.</param>
    public ArcList(INotificationDelegator parent)
    {
      // A null parent is allowed; FireDataContentChanged then raises nothing.
      Parent = parent;
    }

    #endregion

    #region Private methods
    /// <summary>
    /// Fires the data content changed.
    /// </summary>
    /// <param name="args">The <see cref="LANNOLOR.Flooding.Interface.DataModule.FloodingDataChangedEventArgs"/> instance containing the event data.</param>
    private void FireDataContentChanged(FloodingDataChangedEventArgs args)
    {
      if (Parent != null)
      {
        Parent.FireDataContentChanged(this, args);
      }
    }
    #endregion

    #region IArcList Methods

    /// <summary>
    /// Removes all keys and values from the <see cref="T:System.Collections.Generic.Dictionary`2" />.
    /// </summary>
    public new void Clear()
    {
      // Only the dictionary is emptied. Points keep their Arcs entries, ArcPointList is left as it
      // is, and no undo step is pushed.
      base.Clear();
      FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.MeshArcListCleared, this));
    }

    /// <summary>
    /// Adds the arc.
    /// </summary>
    /// <param name="arc">The arc.</param>
    private void AddArc(IArc arc)
    {
      // A duplicate id is ignored rather than replacing the stored arc.
      if (arc == null || ContainsKey(arc.Id))
      {
        return;
      }

      // The lambda together with arc.Id describes the inverse step, RemoveArc on this id. It is
      // pushed before any state changes.
      UndoRedoManager.UndoRedoManager.Instance().Push(item => RemoveArc(item), arc.Id);

      // A point's Arcs list acts as a reference count. RemoveArc and UpdateArc drop a point from
      // ArcPointList only when that list becomes empty. For a polygon arc, First and Last are one
      // instance, so it gets this arc twice and loses it twice.
      arc.First.Arcs.Add(arc);
      if (!ArcPointList.ContainKey(arc.First.Id))
      {
        ArcPointList.Add(arc.First, arc.First);
      }

      arc.Last.Arcs.Add(arc);
      if (!ArcPointList.ContainKey(arc.Last.Id))
      {
        ArcPointList.Add(arc.Last, arc.Last);
      }

      foreach (var point in arc.Verticies)
      {
        point.Arcs.Add(arc);
        if (!ArcPointList.ContainKey(point.Id))
        {
          ArcPointList.Add(point, point);
        }
      }

      // The arc is stored only after all its points are linked.
      Add(arc.Id, arc);

      // No MeshArcAdded event fires while IsDisableUndoRecord is set or a CurTransaction is open.
      if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
      {
        FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.MeshArcAdded, arc));
      }
    }

    /// <summary>
    /// Removes the arc.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns></returns>
    public bool RemoveArc(string id)
    {
      // A null or empty id returns false and changes nothing.
      if (string.IsNullOrEmpty(id))
      { 
        return false;
      }

      if (ContainsKey(id))
      {
        IArc arc = this[id];
        // The inverse step re-adds this same arc instance, with its same point objects.
        UndoRedoManager.UndoRedoManager.Instance().Push(item => AddArc(item), arc);

        arc.First.Arcs.Remove(arc);
        // A shared node survives. For example, if arcs A and B both end at node P, removing A
        // leaves B in P.Arcs, so P stays in ArcPointList.
        if (!arc.First.Arcs.Any())
        {
          ArcPointList.Remove(arc.First);
        }

        arc.Last.Arcs.Remove(arc);
        if (!arc.Last.Arcs.Any())
        {
          ArcPointList.Remove(arc.Last);
        }

        foreach (var point in arc.Verticies)
        {
          point.Arcs.Remove(arc);
          if (!point.Arcs.Any())
          {
            ArcPointList.Remove(point);
          }
        }

        // Remove returns true here, because the key was checked above.
        bool bRemove = Remove(id);

        if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
        {
          FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.MeshArcRemoved, arc));
        }

        return bRemove;
      }
      return false;
    }
    /// <summary>
    /// Adds the arc.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="arcGeom">The arc geom.</param>
    public void AddArc(string id, IGeometry arcGeom, int attribute = 0)
    {
      // A null id makes the dictionary's ContainsKey throw ArgumentNullException, so the Guid
      // fallback in Arc is not reached from this path.
      if (arcGeom == null || ContainsKey(id))
      {
        return;
      }

      // GeoAPI Dimension gives 1 for curves and 2 for surfaces. Any other dimension, such as 0 for
      // a point, adds nothing.
      switch ((int)arcGeom.Dimension)
      { 
        case 1://LineString
          {
            ILineString line = (ILineString)arcGeom;
            var cd = line.Coordinates[0];
            var arc = new Arc(id, attribute);
            // If ArcPointList already holds an entry matching this new point, the stored instance
            // replaces it, so arcs that meet share one point object. A reused point keeps its own
            // IsNode value.
            IArcPoint point = new ArcPoint() { X = cd.X, Y = cd.Y, IsNode = true };
            if (ArcPointList.ContainsKey(point))
            {
              point = ArcPointList[point];
            }
            else
            {
              ArcPointList.Add(point, point);
            }
            arc.First = point;
            // The first and last coordinates are skipped, so only interior coordinates become
            // vertices. A 4-coordinate line yields vertices from indices 1 and 2, and a
            // 2-coordinate line yields none.
            for (int i = 1; i < line.Coordinates.Length - 1; i++)
            {
              cd = line.Coordinates[i];
              point = new ArcPoint() { X = cd.X, Y = cd.Y };
              if (ArcPointList.ContainsKey(point))
              {
                point = ArcPointList[point];
              }
              else
              {
                ArcPointList.Add(point, point);
              }
              arc.Verticies.Add(point);
            }
            // If the line ends where it starts, the lookup returns the same instance as First.
            cd = line.Coordinates[line.Coordinates.Length - 1];
            point = new ArcPoint() { X = cd.X, Y = cd.Y, IsNode = true };
            if (ArcPointList.ContainsKey(point))
            {
              point = ArcPointList[point];
            }
            else
            {
              ArcPointList.Add(point, point);
            }
            arc.Last = point;
            // The points are already in ArcPointList, so the private AddArc only adds the Arcs
            // links for them.
            AddArc(arc);
            break;
          }
        case 2://Polygon
          {
            var arc = new Arc(id, attribute);
            IPolygon polygon = (IPolygon)arcGeom;
            // Stopping the loop at Length - 1 drops the last coordinate, so for a closed ring the
            // repeated start point is not stored twice. A square ring of 5 coordinates gives
            // vertices 1, 2 and 3.
            var cd = polygon.Coordinates[0];
            IArcPoint point = new ArcPoint() { X = cd.X, Y = cd.Y, IsNode = true };
            if (ArcPointList.ContainsKey(point))
            {
              point = ArcPointList[point];
            }
            else
            {
              ArcPointList.Add(point, point);
            }
            arc.First = point;
            // First and Last are the same object here, and IsClosed is not set.
            arc.Last = point;
            for (int i = 1; i < polygon.Coordinates.Length - 1; i++)
            {
              cd = polygon.Coordinates[i];
              point = new ArcPoint() { X = cd.X, Y = cd.Y };
              if (ArcPointList.ContainsKey(point))
              {
                point = ArcPointList[point];
              }
              else
              {
                ArcPointList.Add(point, point);
              }
              arc.Verticies.Add(point);
            }

            AddArc(arc);
            break;
          }
        default:
         return;
      }
    }

    /// <summary>
    /// Updates the arc.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="arcGeom">The arc geom.</param>
    public void UpdateArc(string id, IGeometry arcGeom)
    {
      // Only an existing id can be updated; a missing id or null geometry does nothing.
      if (arcGeom == null || !ContainsKey(id))
      {
        return;
      }

      IArc oldArc = this[id];

      switch ((int)arcGeom.Dimension)
      { 
        case 1://LineString
          {
            // A new Arc instance with the same id and the old Attribute replaces the old one
            // instead of changing it in place.
            IArc arc = new Arc(id, oldArc.Attribute);
            ILineString line = (ILineString)arcGeom;
            var cd = line.Coordinates[0];
            IArcPoint point = new ArcPoint() { X = cd.X, Y = cd.Y, IsNode = true };
            if (ArcPointList.ContainsKey(point))
            {
              point = ArcPointList[point];
            }
            else
            {
              ArcPointList.Add(point, point);
            }
            arc.First = point;
            for (int i = 1; i < line.Coordinates.Length - 1; i++)
            {
              cd = line.Coordinates[i];
              point = new ArcPoint() { X = cd.X, Y = cd.Y };
              if (ArcPointList.ContainsKey(point))
              {
                point = ArcPointList[point];
              }
              else
              {
                ArcPointList.Add(point, point);
              }
              arc.Verticies.Add(point);
            }
            cd = line.Coordinates[line.Coordinates.Length - 1];
            point = new ArcPoint() { X = cd.X, Y = cd.Y, IsNode = true };
            if (ArcPointList.ContainsKey(point))
            {
              point = ArcPointList[point];
            }
            else
            {
              ArcPointList.Add(point, point);
            }
            arc.Last = point;
            
            UpdateArc(id, arc);
          }
          break;
        case 2://Polygon
          {
            IArc arc = new Arc(id, oldArc.Attribute);
            IPolygon polygon = (IPolygon)arcGeom;
            var cd = polygon.Coordinates[0];
            IArcPoint point = new ArcPoint() { X = cd.X, Y = cd.Y, IsNode = true };
            if (ArcPointList.ContainsKey(point))
            {
              point = ArcPointList[point];
            }
            else
            {
              ArcPointList.Add(point, point);
            }
            arc.First = point;
            arc.Last = point;
            for (int i = 1; i < polygon.Coordinates.Length - 1; i++)
            {
              cd = polygon.Coordinates[i];
              point = new ArcPoint() { X = cd.X, Y = cd.Y };
              if (ArcPointList.ContainsKey(point))
              {
                point = ArcPointList[point];
              }
              else
              {
                ArcPointList.Add(point, point);
              }
              arc.Verticies.Add(point);
            }
            
            UpdateArc(id, arc);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Updates the arc.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="arc">The arc.</param>
    private void UpdateArc(string id, IArc arc)
    {
      // The old instance is captured before it is replaced, so undo calls UpdateArc(id, oldArc)
      // and swaps the instances back.
      UndoRedoManager.UndoRedoManager.Instance().Push(item =>
        {
          UpdateArc(id, item);
        }, this[id]);

      IArc oldArc = this[id];
      // A point used only by the old arc is removed here even when the new arc reuses it. For
      // example, node P, found and reused by the geometry path, leaves ArcPointList at this step
      // and is put back by the ContainKey check below, so that check is needed.
      oldArc.First.Arcs.Remove(oldArc);
      if (!oldArc.First.Arcs.Any())
      {
        ArcPointList.Remove(oldArc.First);
      }

      oldArc.Last.Arcs.Remove(oldArc);
      if (!oldArc.Last.Arcs.Any())
      {
        ArcPointList.Remove(oldArc.Last);
      }

      foreach (var point in oldArc.Verticies)
      {
        point.Arcs.Remove(oldArc);
        if (!point.Arcs.Any())
        {
          ArcPointList.Remove(point);
        }
      }

      // The old entry must go first, because Dictionary.Add throws ArgumentException on a key that
      // is already present.
      Remove(id);

      arc.First.Arcs.Add(arc);
      if (!ArcPointList.ContainKey(arc.First.Id))
      {
        ArcPointList.Add(arc.First, arc.First);
      }

      arc.Last.Arcs.Add(arc);
      if (!ArcPointList.ContainKey(arc.Last.Id))
      {
        ArcPointList.Add(arc.Last, arc.Last);
      }

      foreach (var point in arc.Verticies)
      {
        point.Arcs.Add(arc);
        if (!ArcPointList.ContainKey(point.Id))
        {
          ArcPointList.Add(point, point);
        }
      }

      Add(arc.Id, arc);

      if (!UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.UndoRedoManager.Instance().CurTransaction == null)
      {
        FireDataContentChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.MeshArcUpdated, arc));
      }
    }

    /// <summary>
    /// Adds the new.
    /// </summary>
    /// <returns></returns>
    public IArc AddNew()
    {
      // The new arc has a Guid id, no points, no undo step and no event. First and Last stay null
      // until they are set.
      Arc arc = new Arc();

      Add(arc.Id, arc);
      return arc;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      // The format is the count, then for each arc its position, first index, last index, vertex
      // count, the vertex indices and the attribute. For example, one arc from point 0 to point 3
      // through points 1 and 2 with attribute 5 gives "1 0 0 3 2 1 2 5".
      sb.Append(Count);

      int index = 0;
      foreach (var value in Values)
      {
        // Every arc must have First and Last set here, or dereferencing them throws.
        int firstIndex = value.First.Index;
        int lastIndex = value.Last.Index;
        int verticiesCount = value.Verticies.Count; 

        sb.Append(string.Format(" {0} {1} {2} {3}", index++, firstIndex, lastIndex, verticiesCount));
       
        if (verticiesCount > 0)
        {
          foreach (var vert in value.Verticies)
          {
            sb.Append(" " + vert.Index);
          }
        }
        sb.Append(" " + value.Attribute);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Froms the string.
    /// </summary>
    /// <param name="csMeshArcList">The cs mesh arc list.</param>
    public void FromString(string csMeshArcList)
    {
      // A null string throws on Length. A lone count such as "0" has no space and returns early.
      if (csMeshArcList.Length <= 0 || !csMeshArcList.Contains(" "))
      {
        return;
      }

      string[] tempSegs = csMeshArcList.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

      int startIndex = 0;
      int listCount = int.Parse(tempSegs[startIndex++]);

      for (int i = 0; i < listCount; i++)
      {
        // The stored position is read only to advance past it; each arc gets a new id and is
        // stored under it.
        int index = int.Parse(tempSegs[startIndex++]);
        int firstIndex = int.Parse(tempSegs[startIndex++]);
        int lastIndex = int.Parse(tempSegs[startIndex++]);
        int verticiesCount = int.Parse(tempSegs[startIndex++]);
        Arc arc = new Arc();
        Add(arc.Id, arc);
        // Indices resolve by position in ArcPointList.Keys, so text written by ToString reads back
        // correctly only when each point's Index equals its position there. An index out of range
        // throws ArgumentOutOfRangeException.
        var points = ArcPointList.Keys.ToList();
        arc.First = points[firstIndex];
        // This path links points directly, with no undo step and no event.
        arc.First.Arcs.Add(arc);
        arc.Last = points[lastIndex];
        arc.Last.Arcs.Add(arc);
        for (int j = 0; j < verticiesCount; j++)
        {
          IArcPoint vertex = points[int.Parse(tempSegs[startIndex++])];
          if (vertex != null)
          {
            arc.Verticies.Add(vertex);
            vertex.Arcs.Add(arc);
          }
        }
        // The attribute is the last token of each arc. A short or malformed string throws from
        // int.Parse or from the array index.
        arc.Attribute = int.Parse(tempSegs[startIndex++]);
      }
    }
    #endregion
  }
}
