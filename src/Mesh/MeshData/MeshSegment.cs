/*
 * Represents an undirected segment between two node instances, with an id and an index.
 */
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshData
{
    public class MeshSegment: IMeshSegment
    {
        private IMeshNode _start;
        private IMeshNode _end;
        private int _id;
        private int _index;

        public MeshSegment()
        {}

        public MeshSegment(IMeshNode start, IMeshNode end)
        {
            _start = start;
            _end = end;
        }

        public IMeshNode Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public IMeshNode End
        {
            get { return _end; }
            set { _end = value; }
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public override bool Equals(object obj)
        {
            var objSeg = (MeshSegment)obj;
            // Segments match by node identity in either direction, so A-B equals B-A. Nodes with
            // equal coordinates that are different instances do not match.
            return (ReferenceEquals(Start, objSeg.Start) && ReferenceEquals(End, objSeg.End)) ||
                (ReferenceEquals(Start, objSeg.End) && ReferenceEquals(End, objSeg.Start));
        }

        public  override int GetHashCode()
        {
            // XOR gives the same result in either order, so A-B and B-A hash alike, as Equals
            // requires. Both ends must be set before hashing.
            return Start.GetHashCode() ^ End.GetHashCode();
        }
    }
}
