/*
 * A point with an id, x, y, z and an extra value A. Equality compares only X, Y and Z exactly,
 * ignoring Id and A; the hash combines X and Y only, which stays consistent because equal points
 * always share X and Y.
 */
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    public class BreakerLinePoint : IBreakerLinePoint
    {
        public string Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double A { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            BreakerLinePoint other = obj as BreakerLinePoint;
            if (other == null)
                return false;
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }
}
