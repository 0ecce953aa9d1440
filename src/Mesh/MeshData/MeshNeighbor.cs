/*
 * Holds up to four neighbouring mesh elements in a fixed-size array whose slots stay null until a
 * caller fills them.
 */
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshData
{
    public class MeshNeighbor: IMeshNeighbor
    {
        private IMeshElement[] _elements;

        public MeshNeighbor()
        {
            _elements = new IMeshElement[4];
        }

        public IMeshElement[] Elements
        {
            get { return _elements; }
            set { _elements = value; }
        }
    }
}
