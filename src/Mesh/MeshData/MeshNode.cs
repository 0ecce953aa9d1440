/*
 * Represents a mesh point with X, Y and Z, an attribute code and an index, plus the list of
 * elements that use it. Equality, hashing and ordering look only at X and Y.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshData
{
    public class MeshNode:IMeshNode
    {
        private double _x;
        private double _y;
        private double _z;
        private int _attribute;
        private int _index;
        private IList<IMeshElement> _connectedElements;

        public MeshNode(double x, double y, double z=0.0d, int attribute=0)
        {
            _x = x;
            _y = y;
            _z = z;
            _attribute = attribute;
            // The index stays at -1 until a caller assigns one.
            _index = -1;
            // The list is created once and has no setter, so callers add and remove connected
            // elements on this same instance.
            _connectedElements = new List<IMeshElement>();
        }

        /// <summary>
        /// ReadOnly and Browsable only change how a property grid shows these members; code can
        /// still set them.
        /// </summary>
        [ReadOnly(true)]
        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        [ReadOnly(true)]
        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public double Z
        {
            get { return _z; }
            set { _z = value; }
        }

        [Browsable(false)]
        public int Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }
			
		[Browsable(false)]
        public int Index
        {
            get { return _index;}
            set { _index = value; }
        }

        [Browsable(false)]
        public bool IsOnArc { get; set; }

        [Browsable(false)]
        public IList<IMeshElement> ConnectedElements
        {
            get { return _connectedElements; }
        }

        public override bool Equals(Object obj)
        {
            IMeshNode temp = (IMeshNode)obj;
			// Two nodes at the same X and Y are equal even when Z, attribute or index differ. The
			// cast requires obj to be an IMeshNode.
			return (_x == temp.X) && (_y == temp.Y);
        }

        public override int GetHashCode()
		{
			return _x.GetHashCode()^_y.GetHashCode();
		}

        public int CompareTo(MeshNode other)
        {
            // Order by X co-ordinate. If X co-ordinates are equal order by Y co-ordinate
            if (this.X == other.X)
            {
                // For example, (1, 5) against (1, 3) ties on X, so Y decides and the result is
                // positive.
                return this.Y.CompareTo(other.Y);
            }
            else
            {
                return this.X.CompareTo(other.X);
            }
        }
    }
}
