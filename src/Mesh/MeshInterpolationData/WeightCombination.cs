/*
 * Pairs an ID with a list of weight values; the constructor sets an empty ID and list, and the
 * list itself cannot be replaced.
 */
using System.Collections.Generic;

namespace LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData
{
    public class WeightCombination
    {
        public string ID
        {
            get;
            set;
        }

        public List<double> Weights
        {
            get;
            private set;
        }

        public WeightCombination()
        {
            ID = string.Empty;
            Weights = new List<double>();
        }
    }
}
