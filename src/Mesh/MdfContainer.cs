/*
 * Holds the settings and data for one mesh. These are an extent from (X0, Y0) to (X1, Y1), a
 * projection label, two string-data flags and three arc attribute codes. It also holds sub-objects
 * for the mesh definition, topology, breaker lines, scatter data files, interpolation,
 * prioritizing, smoothing, area refinement and editing. Each sub-object is built the first time
 * its property is read, so a reader never gets null and no setup call is needed first. Only the
 * topology can be replaced from outside; every other sub-object stays the same instance once
 * created.
 */
using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
using LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData;
using LANNOLOR.Flooding.DataModule.Mesh.MeshEditingData;
using LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Mesh
{
    public class MdfContainer:IMdfContainer
    {
        /// <summary>
        /// These fields start null and are filled by the matching property getter on first read.
        /// </summary>
        private IMeshDefinition _meshDefinition;
        private IBreakerLineList _breakerLineList;
        private IScatterDataFileList _scatterDataFileList;
        private IMeshTopoData _meshTopoData;
        private IInterpolationOptionDef _interpolationOptionDef;
        private IPrioritizeDataOption _prioritizedDataOption;
        private ITriangleSmoothingOption _triangleSmoothingOption;
        private ITriangleAreaRefinmentOption _triangleAreaRefinmentOption;
        private IMeshEditingOption _meshEditingOption;

        public double X0 { get; set; }
        public double Y0 { get; set; }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public string MapProj { get; set; }
        public bool SaveAsString { get; set; }
        public bool InterpolateUsingStringData { get; set; }
        public int BaselineArcAttribute { get; set; }
        public int CoastlineArcAttribute { get; set; }
        public int EdgemaplineArcAttribute { get; set; }

        /// <summary>
        /// Callers set and read this flag; nothing in this class reads or changes it.
        /// </summary>
        public bool IsMeshLoaded { get; set; }

        /// <summary>
        /// Each lazy property follows the same steps: check the field, build a default object if it
        /// is null, then return the cached instance on later reads.
        /// </summary>
        public IMeshDefinition MeshDefinition
        {
            get
            {
                if (_meshDefinition == null)
                    _meshDefinition = new MeshDefinition();
                return _meshDefinition;
            }
        }

        public IMeshTopoData MeshTopoData
        {
            get
            {
                if (_meshTopoData == null)
                    _meshTopoData = new MeshTopoData();
                return _meshTopoData;
            }
            // Assigning null is allowed: the next read then builds a fresh, empty MeshTopoData in
            // its place.
            set
            {
                _meshTopoData = value;
            }
        }

       public IBreakerLineList BreakerLineList
        {
            get
            {
                if (_breakerLineList == null)
                    _breakerLineList = new BreakerLineList();
                return _breakerLineList;
            }
        }

       public IScatterDataFileList ScatterDataFileList
        {
            get
            {
                if (_scatterDataFileList == null)
                    _scatterDataFileList = new ScatterDataFileList();
                return _scatterDataFileList;
            }
        }

       public IInterpolationOptionDef InterpolationOptionDef
       {
           get
           {
               if (_interpolationOptionDef == null)
                   _interpolationOptionDef = new InterpolationOptionDef();
               return _interpolationOptionDef;
           }
       }

        public IPrioritizeDataOption PrioritizedDataOption
        {
            get
            {
                if (_prioritizedDataOption == null)
                    _prioritizedDataOption = new PrioritizeDataOption();
                return _prioritizedDataOption;
            }
        }

        public ITriangleSmoothingOption TriangleSmoothingOption
        {
            get
            {
                if (_triangleSmoothingOption == null)
                    _triangleSmoothingOption = new TriangleSmoothingOption();
                return _triangleSmoothingOption;
            }
        }

        public ITriangleAreaRefinmentOption TriangleAreaRefinmentOption
        {
            get
            {
                if (_triangleAreaRefinmentOption == null)
                    _triangleAreaRefinmentOption = new TriangleAreaRefinmentOption();
                return _triangleAreaRefinmentOption;
            }
        }

        public IMeshEditingOption MeshEditingOption
        {
            get
            {
                if (_meshEditingOption == null)
                    _meshEditingOption = new MeshEditingOption();
                return _meshEditingOption;
            }
        }

        /// <summary>
        /// The default extent is a 5000 by 5000 square centred on the origin, from (-2500, -2500)
        /// to (2500, 2500).
        /// </summary>
        public MdfContainer()
        {
            X0 = -2500;
            Y0 = -2500;
            X1 = 2500;
            Y1 = 2500;
            MapProj = "NON-UTM";
            SaveAsString = true;
            InterpolateUsingStringData = true;

            // The three arc attribute defaults are distinct values (100, 110 and 120), and each
            // can be changed on its own.
            BaselineArcAttribute = 100;
	        CoastlineArcAttribute = 110;
	        EdgemaplineArcAttribute = 120;
        }
    }
}
