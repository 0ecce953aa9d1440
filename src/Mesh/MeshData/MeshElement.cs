/*
 * Represents a mesh element as an ordered ring of nodes, with an id and an index, and computes the
 * area the ring encloses. The ring holds three or four nodes, or any count chosen by the caller.
 */
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshData
{
    public class MeshElement : IMeshElement
    {
        private int _id;
        private int _index;
        private IMeshNode[] _nodes;

        /// <summary>
        /// All slots start null; every slot must hold a node before GetArea is called.
        /// </summary>
        public MeshElement(int nodeCount)
        {
            _nodes = new IMeshNode[nodeCount];
        }

        public MeshElement(IMeshNode node1, IMeshNode node2, IMeshNode node3)
        {
            _nodes = new IMeshNode[3];
            _nodes[0] = node1;
            _nodes[1] = node2;
            _nodes[2] = node3;
        }

        public MeshElement(IMeshNode node1, IMeshNode node2, IMeshNode node3, IMeshNode node4)
        {
            _nodes = new IMeshNode[4];
            _nodes[0] = node1;
            _nodes[1] = node2;
            _nodes[2] = node3;
            _nodes[3] = node4;
        }

        public int Index
        {
            get { return _index;}
            set { _index = value; }
        }

        public IMeshNode[] Nodes
        {
            get { return _nodes; }
            set { _nodes = value; }
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The area of the polygon that the nodes span, in either winding order.
        /// </summary>
        public double GetArea()
        {
            double twiceArea = 0.0d;
            for (int i = 0; i < _nodes.Length; i++)
            {
                IMeshNode node = _nodes[i];
                // The modulo wraps the last node back to the first, closing the ring. For the unit
                // square (0,0), (1,0), (1,1), (0,1) the terms are 0, 1, 1 and 0, which sum to 2,
                // so the area is 1.
                IMeshNode next = _nodes[(i + 1) % _nodes.Length];
                twiceArea += node.X * next.Y - next.X * node.Y;
            }
            return System.Math.Abs(twiceArea) / 2;
        }
    }
}
