/*
 * Holds one breaker line as an id, a name, first and last points, and a list of further vertices;
 * the constructor creates all three objects so none of them starts null.
 */
using System.Collections.Generic;
using LANNOLOR.Flooding.Interface.DataModule;


namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    public class BreakerLine : IBreakerLine

    {
        public string Id { get; set; }
        public string Name { get; set; }
        public BreakerLinePoint first {get; set; }
		public BreakerLinePoint last {get; set; }
		public IList<BreakerLinePoint> verticies { get; set; }

        public BreakerLine():base()
        {
            verticies = new List<BreakerLinePoint>();
            first = new BreakerLinePoint();
            last = new BreakerLinePoint();
        }
    }

}
