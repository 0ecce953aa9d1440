/*
 * Declares the rectangular-grid model's parameters: grid file paths, a keyed list of boundaries
 * with their source and curve settings, and the map and time-series result requests. Most items
 * carry an id and a name and can push a transaction-end notification, whose info label defaults to
 * "Transaction".
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Generic.MikeZero;

namespace LANNOLOR.Flooding.Interface.DataModule
{
    public interface IM21ParamsContainer
    {
        event EventHandler<FloodingDataChangedEventArgs> DomainFilePathChanged;

        string GridFilePath { get; set; }
        string FineGridFilePath { get; set; }
        IM21BoundaryList Boundaries { get; }
        IM21ResultSpec ResultSpec { get; }
        void FireDomainFilePathChanged(FloodingDataChangedEventArgs args);
    }

    public interface IM21ResultSpec
    {
        ISimpleList<IResult2DMap> Result2DMapList { get; }
        ISimpleList<IResult2DTimeSeries> Result2DTimeSeriesList { get; }
    }

    /// <summary>
    /// The rectangular-grid model's boundaries, keyed by id.
    /// </summary>
    public interface IM21BoundaryList : IDictionary<string, IM21Boundary>, INotificationDelegator, IValidatable
    {
        event EventHandler<FloodingDataChangedEventArgs> BoundaryDataChanged;
        event EventHandler<M21BoundaryDefaultFromToEventArgs> BoundaryDefaultLocation;

        /// <summary>
        /// The id defaults to null when not given; only AddBoundary takes a boundary from the
        /// caller.
        /// </summary>
        IM21Boundary CreateItemObj(string id = null);
        bool IsUniqueName(string name);
        IM21Boundary FindBounaryByName(string name);
        IM21Boundary AddNew();
        void AddBoundary(IM21Boundary boundary);
        /// <summary>
        /// Removes by id, not by name, and reports success as a bool, while FindBounaryByName and
        /// IsUniqueName work on names.
        /// </summary>
        bool RemoveBoundary(string id);
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IM21Boundary : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        bool Enable { get; set; }
        /// <summary>
        /// Its drop-down in DomainValueStrings offers only Constant, Type 3, Source, Advanced
        /// source and Weir of Boundary2DType.
        /// </summary>
        Boundary2DType BndType { get; set; }
        /// <summary>
        /// From and To give one pair of coordinates and Source another, besides the LocationList
        /// points.
        /// </summary>
        double FromX { get; set; }
        double FromY { get; set; }
        double ToX { get; set; }
        double ToY { get; set; }
        double SourceX { get; set; }
        double SourceY { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        IM2DHDSource HDSource { get; }
        IM2DHDQHCurve QHRelation { get; }
        /// <summary>
        /// Format2, Format3 and HDSource.Format share one drop-down list instance in
        /// DomainValueStrings with three format texts.
        /// </summary>
        FormatType Format2 { get; set; }
        FormatType Format3 { get; set; }
        double ConstValue { get; set; }
        string FilePath { get; set; }
        int ItemNo { get; set; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    /// <summary>
    /// Point source settings.
    /// </summary>
    public interface IM2DHDSource
    {
        /// <summary>
        /// Discharge, velocity and direction each have a constant and an item number, and all share
        /// the one FilePath.
        /// </summary>
        BndSourceType SourceType { get; set; }
        FormatType Format { get; set; }
        double DischargeConstValue { get; set; }
        string FilePath { get; set; }
        int DisItemNo { get; set; }
        double VelocityConstValue { get; set; }
        int VelItemNo { get; set; }
        double DirectionConstValue { get; set; }
        int DirItemNo { get; set; }
        string ConnectedSource { get; set; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    /// <summary>
    /// A discharge and water level curve.
    /// </summary>
    public interface IM2DHDQHCurve
    {
        /// <summary>
        /// Its drop-down offers Table and Formula.
        /// </summary>
        QHRelationType QHType { get; set; }
        double ReferenceValue { get; set; }
        ISimpleList<IQHValue> QHList { get; }
        void PushTransactionEndNotification(string info = "Transaction");
        void CreateQHCurveDfs0(string fileName);
        void CreateQHCurveTable(string fileName);
    }

    public interface IQHValue : IHasId, IHasName
    {
        double H { get; set; }
        double Q { get; set; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface ILocation2D : IHasId, IHasName
    {
        double X { get; set; }
        double Y { get; set; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface ITSItemData : IHasId, IHasName
    {
        eumItem ItemType { get; set; }
        int NoDecimal { get; set; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IResult2DMap : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        string FilePath { get; set; }
        /// <summary>
        /// ItemTypes is settable as a whole list of int codes, unlike LocationList, which has only
        /// a getter.
        /// </summary>
        ISimpleValueList<int> ItemTypes { get; set; }
        string ADComponent { get; set; }
        ContentType Content { get; set; }
        ExtentOption Extent { get; set; }
        /// <summary>
        /// The same timing fields recur in IResult2DTimeSeries.
        /// </summary>
        PeriodType Period { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        int Frequency { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }

    public interface IResult2DTimeSeries : IHasId, IHasName, INotificationDelegator, IValidatable
    {
        /// <summary>
        /// Has the same timing fields as IResult2DMap but no content, extent or AD component.
        /// </summary>
        string FilePath { get; set; }
        PeriodType Period { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        int Frequency { get; set; }
        ISimpleValueList<int> ItemTypes { get; set; }
        ISimpleList<ILocation2D> LocationList { get; }
        void PushTransactionEndNotification(string info = "Transaction");
    }
}
