/*
 * Declares the flexible-mesh side. It covers a container with extent, projection and option sets,
 * and the mesh definition of arc points, arcs, polygon identifiers and triangulation settings. It
 * also covers the built topology of nodes, elements and segments, and the interpolation inputs and
 * options. Several option types save to and load from native handles, and several lists can be
 * filled from a string form. Topology collections are keyed by the objects themselves, so their
 * lookups depend on how those objects define equality.
 */
using System;
using System.Collections.Generic;
using GeoAPI.Geometries;
using LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData;
using LANNOLOR.Flooding.DataModule.Mesh.MeshInterpolationData;

namespace LANNOLOR.Flooding.Interface.DataModule
{
    /// <summary>
    /// The flexible-mesh setup: extent, mesh definition, mesh, interpolation data and options.
    /// </summary>
    public interface IMdfContainer
    {
        double X0 { get; set; }
        double Y0 { get; set; }
        double X1 { get; set; }
        double Y1 { get; set; }
        string MapProj { get; set; }
        bool SaveAsString { get; set; }
        bool InterpolateUsingStringData { get; set; }
        /// <summary>
        /// The three arc attribute settings are plain ints.
        /// </summary>
        int BaselineArcAttribute { get; set; }
        int CoastlineArcAttribute { get; set; }
        int EdgemaplineArcAttribute { get; set; }
        bool IsMeshLoaded { get; set; }
        IMeshDefinition MeshDefinition { get; }
        /// <summary>
        /// MeshTopoData is settable while MeshDefinition has only a getter, so a mesh can be
        /// replaced as a whole.
        /// </summary>
        IMeshTopoData MeshTopoData { get; set; }
        IBreakerLineList BreakerLineList { get; }
        IScatterDataFileList ScatterDataFileList { get; }
        IInterpolationOptionDef InterpolationOptionDef { get; }
        IPrioritizeDataOption PrioritizedDataOption { get; }
        ITriangleSmoothingOption TriangleSmoothingOption { get; }
        ITriangleAreaRefinmentOption TriangleAreaRefinmentOption { get; }
        IMeshEditingOption MeshEditingOption { get; }
    }

    public interface IMeshNode
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        int Attribute { get; set; }
        int Index { get; set; }
        bool IsOnArc { get; set; }
        /// <summary>
        /// ConnectedElements has only a getter, so the list is changed in place, not replaced.
        /// </summary>
        IList<IMeshElement> ConnectedElements { get; }
    }

    public interface IMeshElement
    {
        /// <summary>
        /// Index and Id are separate ints.
        /// </summary>
        int Index { get; set; }
        IMeshNode[] Nodes { get; set; }
        int Id { get; set; }
        double GetArea();
    }

    public interface IMeshSegment
    {
        IMeshNode Start { get; set; }
        IMeshNode End { get; set; }
        int Id { get; set; }
        int Index { get; set; }
    }

    public interface IMeshNeighbor
    {
        IMeshElement[] Elements { get; set; }
    }

    public interface IMeshTopoData
    {
        int NoTriElements { get; set; }
        int NoTriNodes { get; set; }
        /// <summary>
        /// Each dictionary maps an object to itself, so a lookup with an equal node or element
        /// returns the stored instance.
        /// </summary>
        Dictionary<IMeshNode, IMeshNode> Nodes { get; set; }
        Dictionary<IMeshElement, IMeshElement> Elements { get; set; }
        HashSet<IMeshSegment> ArcEdgeSegments { get; set; }
        /// <summary>
        /// MeshElemFaces has no setter, unlike ArcEdgeSegments, which SetEdgeSegments also fills
        /// from a list.
        /// </summary>
        HashSet<IMeshSegment> MeshElemFaces { get; }
        List<List<IMeshNode>> MeshDomainPeripheryNodes { get; }
        IList<int> PolygonIndex { get; set; }
        bool IsEmpty { get; }

        void SetEdgeSegments(List<IMeshSegment> edgeSegments);
        IMeshNode GetMeshNodeByPos(double x, double y);
        /// <summary>
        /// z and the attribute a default to 0.
        /// </summary>
        IMeshNode AddNewNode(double x, double y, double z = 0.0, int a = 0);
        IMeshElement AddNewElement(int nodeCount);
        /// <summary>
        /// Smooth defaults to 6 iterations.
        /// </summary>
        void Smooth(int iteration = 6);
        /// <summary>
        /// nBase defaults to 1.
        /// </summary>
        void ExportToMesh(string filePath, string utmZone, int nBase = 1);
        /// <summary>
        /// calculatePeriphery defaults to false; the periphery is held as one node list per run in
        /// MeshDomainPeripheryNodes.
        /// </summary>
        void UpdateInternals(bool calculatePeriphery = false);
        /// <summary>
        /// Takes a lower-left point, cell counts nx and ny, spacings dx and dy, a rotation, fDelVal
        /// and a value array Arr.
        /// </summary>
        void CreateQuadrangleMeshFromDfs2(double lowerLeftPointX, double lowerLeftPointY, int nx, int ny, double dx, double dy, double rotation, float fDelVal, float[] Arr);
        /// <summary>
        /// An overload taking a native handle, not an override of object.ToString.
        /// </summary>
        void ToString(IntPtr hFile);
    }

    /// <summary>
    /// Points, arcs, polygon identifiers and triangulation settings of a mesh to be made.
    /// </summary>
    public interface IMeshDefinition
    {
        event EventHandler<FloodingDataChangedEventArgs> MeshDefinitionChanged;

        /// <summary>
        /// All four parts are settable, so a definition can swap any of them as a whole.
        /// </summary>
        IArcPointList ArcPoints { get; set; }
        IArcList Arcs { get; set; }
        IPolygonIdentifierList PolygonIdentifiers { get; set; }
        ITriangulationParams TriangulationParems { get; set; }
    }

    public interface IArcPoint
    {
        string Id { get; set; }
        string Name { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        /// <summary>
        /// A is an int here but a double in IBreakerLinePoint.
        /// </summary>
        int A { get; set; }
        bool IsNode { get; set; }
        int Index { get; set; }
        double Sieta { get; set; }
        double Lenda { get; set; }
        IList<IArc> Arcs { get; }
    }

    /// <summary>
    /// Arc points keyed by position, and also found by id.
    /// </summary>
    public interface IArcPointList : IDictionary<IArcPoint, IArcPoint>
    {
        void AddPoint(string id, IGeometry pointGeom, int attribute = 0);
        /// <summary>
        /// ContainKey looks up by string id, apart from the dictionary's own ContainsKey, which
        /// takes an IArcPoint key.
        /// </summary>
        bool ContainKey(string id);
        IArcPoint AddNew(double x, double y);
        void Save(IntPtr hFile);
        /// <summary>
        /// Load also takes a map from int to the concrete ArcPoint type.
        /// </summary>
        void Load(IntPtr hTarget, Dictionary<int, ArcPoint> Map);
        void FromString(string csMeshPointList);
    }

    public interface IArc
    {
        string Id { get; set; }
        IArcPoint First { get; set; }
        IArcPoint Last { get; set; }
        /// <summary>
        /// Verticies has only a getter, while First and Last are settable.
        /// </summary>
        IList<IArcPoint> Verticies { get; }
        int Attribute { get; set; }
        bool IsClosed { get; set; }
    }

    /// <summary>
    /// Keyed by arc id, with AddArc and UpdateArc taking a geometry for that id.
    /// </summary>
    public interface IArcList : IDictionary<string, IArc>
    {
        INotificationDelegator Parent { get; set; }
        IArcPointList ArcPointList { get; set; }
        bool RemoveArc(string id);
        void AddArc(string id, IGeometry arcGeom, int attribute = 0);
        void UpdateArc(string id, IGeometry arcGeom);
        IArc AddNew();
        void FromString(string csMeshArcList);
    }

    public interface IPolygonIdentifier
    {
        string Id { get; set; }
        INotificationDelegator Parent { get; set; }
        string Name { get; set; }
        double X { get; set; }
        double Y { get; set; }
        /// <summary>
        /// LocalMaximumArea sits beside the UseLocalSetting flag, while ITriangulationParams holds
        /// MaximumElemArea for the whole mesh.
        /// </summary>
        bool UseLocalSetting { get; set; }
        double LocalMaximumArea { get; set; }
        int MeshType { get; set; }
        IList<IArc> Arcs { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IPolygonIdentifierList : IDictionary<string, IPolygonIdentifier>
    {
        INotificationDelegator Parent { get; set; }
        /// <summary>
        /// ClearAll sits beside the dictionary's own Clear.
        /// </summary>
        void ClearAll();
        IPolygonIdentifier AddIdentifier(string id, IPoint areaPoint);
        bool RemoveIdentifier(string id);
        IPolygonIdentifier AddNew();
        string InterpolationToString();
    }

    public interface ITriangulationParams
    {
        bool Default { get; set; }
        double MaximumElemArea { get; set; }
        string CommandLine { get; set; }
        double MinimumAngle { get; set; }
        int MaxNumNodes { get; set; }
        /// <summary>
        /// Save takes a file handle and Load a target handle, both native pointers.
        /// </summary>
        void Save(IntPtr hFile);
        void Load(IntPtr hTarget);
    }

    public interface IBreakerLinePoint
    {
        string Id { get; set; }
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        double A { get; set; }
    }

    public interface IBreakerLine
    {
        string Id { get; set; }
        /// <summary>
        /// A breaker line has only an id and a name here.
        /// </summary>
        string Name { get; set; }
    }

    public interface IBreakerLineList : IList<IBreakerLine>
    {
        void FromString(string csBreakerLineList);
    }

    /// <summary>
    /// A file of scatter data for interpolation.
    /// </summary>
    public interface IScatterDataFile
    {
        bool Selected { get; set; }
        bool Encrypted { get; set; }
        int XYUnit { get; set; }
        int ZUnit { get; set; }
        /// <summary>
        /// Reading and writing report success as a bool, and GetErrorMsg returns a string.
        /// </summary>
        bool ReadHeader(string path);
        bool ReadData(string path);
        bool WriteData(string path, string csTargetProj);
        void RemoveData();
        bool Convert(string to);
        /// <summary>
        /// Both units default to 0.
        /// </summary>
        void EnableUBG(bool bEnable, int XYUnit = 0, int ZUnit = 0);
        bool IsUBGEnabled();
        string GetPath();
        void SetPath(string path);
        string GetProjection(bool bInMemoryData);
        string GetErrorMsg();
        void RemoveAt(int i);
        void SetX(int i, double value);
        void SetY(int i, double value);
        void SetZ(int i, double value);
        void AddZ(int i, double value);
    }

    /// <summary>
    /// Adds nothing to IList of scatter data files.
    /// </summary>
    public interface IScatterDataFileList : IList<IScatterDataFile>
    {
    }

    public interface IInterpolationOptionDef
    {
        /// <summary>
        /// Method and BoundaryMethod use enums nested in InterpolationOptionDef.
        /// </summary>
        InterpolationOptionDef.InterpolationMethodEnum Method { get; set; }
        bool Truncate { get; set; }
        double TruncateMin { get; set; }
        double TruncateMax { get; set; }
        double Extrapolate { get; set; }
        bool CopyValue { get; set; }
        double MaxDistance { get; set; }
        bool NaturalNeighborExtrapolation { get; set; }
        double NaturalNeighborBoundingWindowSize { get; set; }
        InterpolationOptionDef.BoundaryMethodEnum BoundaryMethod { get; set; }
        int InverseDistanceWeightedP { get; set; }
        void Save(IntPtr hFile);
        void Load(IntPtr hTarget);
        /// <summary>
        /// These setters take a flag together with its related values, which the properties also
        /// expose one at a time.
        /// </summary>
        void SetTruncate(bool bTruncate, double fMin, double fMax);
        void SetCopyValue(bool bCopyValue, double maxDistance);
        void SetNaturalNeighborOptions(bool bNaturalNeighborExtrapolation, double naturalNeighborBoundingWindowSize);
    }

    public interface IPrioritizeDataOption
    {
        /// <summary>
        /// WeightCombinations has only a getter.
        /// </summary>
        List<WeightCombination> WeightCombinations { get; }
        bool UsePrioritization { get; set; }
        int GlobalPrioritization { get; set; }
        void Save(IntPtr hFile);
        void Load(IntPtr hTarget);
    }

    public interface ITriangleSmoothingOption
    {
        int Iterations { get; set; }
        bool ConstrainedSmoothing { get; set; }
        bool ArcNodesFixed { get; set; }
        /// <summary>
        /// Save and Load both default iPostFix to 1.
        /// </summary>
        void Save(IntPtr hFile, int iPostFix = 1);
        void Load(IntPtr hTarget, int iPostFix = 1);
    }

    public interface ITriangleAreaRefinmentOption
    {
        double Factor { get; set; }
        int Iterations { get; set; }
        void Save(IntPtr hFile);
        void Load(IntPtr hTarget);
    }

    public interface IMeshEditingOption
    {
        /// <summary>
        /// All four editing settings are int codes.
        /// </summary>
        int DeleteMeshNodeAction { get; set; }
        int CodeValueSetting { get; set; }
        int CodeValue { get; set; }
        int ReTriangulateAddNode { get; set; }
        void Save(IntPtr hFile);
        void Load(IntPtr hTarget);
    }
}
