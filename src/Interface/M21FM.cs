/*
 * Declares the flexible-mesh model's parameters. They are the mesh file path, boundaries tied to
 * mesh nodes and codes with soft-start, source and curve settings, and map, time-series and
 * discharge result requests. Boundaries link to the mesh through IMeshNode locations and list
 * calls that take an IMeshTopoData.
 */
using System;
using System.Collections.Generic;

namespace LANNOLOR.Flooding.Interface.DataModule
{
    public interface IM21FMParamsContainer
    {
        event EventHandler<FloodingDataChangedEventArgs> DomainFilePathChanged;

        string MeshFilePath { get; set; }
        IM21FMBoundaryList Boundaries { get; }
        IM21FMResultSpec ResultSpec { get; }
        void FireDomainFilePathChanged(FloodingDataChangedEventArgs args);
    }

    public interface IM21FMResultSpec
    {
        ISimpleList<IResult2DFMMap> Result2DMapList { get; }
        ISimpleList<IResult2DFMTimeSeries> Result2DTimeSeriesList { get; }
        ISimpleList<IResult2DFMDischarge> Result2DDischargeList { get; }
    }

    /// <summary>
    /// The flexible-mesh model's boundaries, keyed by id, always holding the default closed
    /// boundary with code 1.
    /// </summary>
    public interface IM21FMBoundaryList : IDictionary<string, IM21FMBoundary>, INotificationDelegator, IValidatable
    {
        event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;

        /// <summary>
        /// Unlike the rectangular list, creation accepts an optional boundary code, and AddNew also
        /// optional mesh nodes, all defaulting to null.
        /// </summary>
        IM21FMBoundary CreateItemObj(string id = null, int? bndCode = null);
        bool IsUniqueName(string name);
        IM21FMBoundary FindBounaryByName(string name);
        IM21FMBoundary AddNew(int? bndCode = null, IMeshNode[] location = null);
        void AddBoundary(IM21FMBoundary boundary);
        bool RemoveBoundary(string id);
        /// <summary>
        /// A set and get pair for the list's default FMClosedType.
        /// </summary>
        void SetDefaultLandType(FMClosedType type);
        FMClosedType GetDefaultLandType();
        /// <summary>
        /// Both take the mesh topology as an argument rather than reading it from a container.
        /// </summary>
        void UpdateBndLocations(IMeshTopoData mesh);
        void SetBoundaryCodeToMesh(IMeshTopoData meshTopoData);
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IM21FMBoundary : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        bool Enable { get; set; }
        /// <summary>
        /// Its drop-down offers eight Boundary2DType members: Total, Specific, Point source,
        /// Interval, QH, Closed, MDU and Closed 1D/2D, a different set from the rectangular list.
        /// </summary>
        Boundary2DType BndType { get; set; }
        double SourceX { get; set; }
        double SourceY { get; set; }
        IMeshNode[] Location { get; set; }
        /// <summary>
        /// Has only a getter here; the list's CreateItemObj and AddNew are the calls that accept a
        /// code.
        /// </summary>
        int BndCode { get; }
        FormatType Format2 { get; set; }
        FormatType Format3 { get; set; }
        /// <summary>
        /// ClosedType, InterpolationType and InterpolationOrder each get a two-entry drop-down
        /// keyed 0 and 1.
        /// </summary>
        FMClosedType ClosedType { get; set; }
        double ConstValue { get; set; }
        string FilePath { get; set; }
        int ItemNo { get; set; }
        FMInterpolationType InterpolationType { get; set; }
        FMInterpolationOrder InterpolationOrder { get; set; }
        IM2DHDSource HDSource { get; }
        IM2DHDQHCurve QHRelation { get; }
        IBndSoftStart SoftStart { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IBndSoftStart
    {
        /// <summary>
        /// Type is an int code, not an enum.
        /// </summary>
        int Type { get; set; }
        double TimeInterval { get; set; }
        double ReferenceValue { get; set; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IResult2DFMMap : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        string FilePath { get; set; }
        ISimpleValueList<int> ItemTypes { get; set; }
        string ADComponent { get; set; }
        ContentType Content { get; set; }
        ExtentOption Extent { get; set; }
        PeriodType Period { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        int Frequency { get; set; }
        /// <summary>
        /// FloodDryTreatment is added over the rectangular map request; the time series adds
        /// InterpolationOption as well.
        /// </summary>
        FloodDryTreatment FloodDryTreatment { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IResult2DFMTimeSeries : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        string FilePath { get; set; }
        PeriodType Period { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        int Frequency { get; set; }
        FloodDryTreatment FloodDryTreatment { get; set; }
        InterpolationOption InterpolationOption { get; set; }
        ISimpleValueList<int> ItemTypes { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    /// <summary>
    /// Has the timing fields and locations but no ItemTypes.
    /// </summary>
    public interface IResult2DFMDischarge : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        string FilePath { get; set; }
        PeriodType Period { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        int Frequency { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }
}
