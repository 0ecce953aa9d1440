#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;
using GeoAPI.Geometries;

#endregion

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData
{
    /// <summary>
    /// This class defines a arc point in a mesh arc.
    /// </summary>
    public class ArcPoint : IComparable<ArcPoint>, IArcPoint, IHasId

    {
        #region IArcPoint Members

        /// <summary>
        ///	Gets/Sets the ID of this point.
        /// </summary>
        [Browsable(false)]
        public string Id { get; set; }

        /// <summary>
        ///	Gets/Sets the name of this point.
        /// </summary>
        [Browsable(false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets/Sets the x coordinate.
        /// </summary>
        [ReadOnly(true)]
        public double X { get; set; }

        /// <summary>
        /// Gets/Sets the y coordinate.
        /// </summary>
        [ReadOnly(true)]
        public double Y { get; set; }

        /// <summary>
        /// Gets/Sets the z coordinate;
        /// </summary>
        [Browsable(false)]
        public double Z { get; set; }

        /// <summary>
        /// Gets/Sets the boundary code.
        /// </summary>
        [DisplayName("Boundary code")]
        [Description("Boundary code")]
        public int A { get; set; }

        /// <summary>
        /// Gets/Sets whether the point is a mesh node.
        /// </summary>
        [Browsable(false)]
        public bool IsNode { get; set; }

        /// <summary>
        /// Gets/Sets the index (the position in the point list).
        /// </summary>
        [Browsable(false)]
        public int Index { get; set; }

        /// <summary>
        ///	Gets/Sets the arc parameter (between 0 and 1).
        /// </summary>
        [Browsable(false)]
        public double Sieta { get; set; }

        /// <summary>
        /// Gets/Sets the normal parameter (between 0 and 1).
        /// </summary>
        [Browsable(false)]
        public double Lenda { get; set; }

        /// <summary>
        /// Gets the arcs the point belongs to.
        /// </summary>
        [Browsable(false)]
        public IList<IArc> Arcs { get; private set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="attribute"></param>
        public ArcPoint(string id = null, int attribute = 0)
        {
            // A null id gets a fresh GUID string, so every point has a non-null Id for the
            // id-keyed map in ArcPointList.
            Id = id ?? Guid.NewGuid().ToString();
            A = attribute;
            Arcs = new List<IArc>();
        }

        /// <summary>
        /// Determines whether this point is the same as the specified point.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Returns true if this point is the same as the specified one.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as ArcPoint;
            if (other == null)
            {
                return false;
            }
            // Equality uses only X and Y; Id, Z, A and IsNode are ignored. ArcPointList is keyed
            // on the point itself, so two points at the same spot count as one key.
            return X == other.X && Y == other.Y;
        }

        /// <summary>
        /// Gets the hash code of this point.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Built from the same X and Y as Equals, so equal points always hash alike. Points
            // mirrored across the diagonal, such as (1,2) and (2,1), get the same hash.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        /// <summary>
        /// Compares this point with another point.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(ArcPoint other)
        {
            // Orders by X, then by Y for equal X. A null other throws.
            return (X == other.X) ? Y.CompareTo(other.Y) : X.CompareTo(other.X);
        }
    }
}
