namespace LANNOLOR.Flooding.Interface.DataModule
{
    /// <summary>
    /// A point in map or grid coordinates.
    /// </summary>
    public struct Position2D
    {
        public double X;
        public double Y;
    }

    /// <summary>
    /// Boundary types. The flexible-mesh model names the first five as Total, Specific,
    /// PointSource, Interval and QH, and has the others besides.
    /// </summary>
    public enum Boundary2DType
    {
        Constant = 0,
        Type3,
        Source,
        AdvancedSource,
        Weir,
        Total = Constant,
        Specific = Type3,
        PointSource = Source,
        Interval = AdvancedSource,
        QH = Weir,
        ClosedType,
        HorizontalClosedBoundary,
        MDU,
        Closed1D2D
    }

    /// <summary>
    /// How a boundary value is given; a file is needed for every format above Constant.
    /// </summary>
    public enum FormatType
    {
        Constant = 0,
        TimeSeries = 1,
        Space = 2
    }

    public enum QHRelationType
    {
        Table = 0,
        Formula = 1
    }

    public enum PeriodType
    {
        Custom = 0,
        Period = 1,
        SpecifiedTime = 2
    }

    /// <summary>
    /// Land boundary types; the values and their texts are in the domain
    /// IM21FMBoundary.ClosedType.
    /// </summary>
    public enum FMClosedType
    {
    }

    /// <summary>
    /// Values and texts in the domain IM21FMBoundary.InterpolationType.
    /// </summary>
    public enum FMInterpolationType
    {
    }

    /// <summary>
    /// Values and texts in the domain IM21FMBoundary.InterpolationOrder.
    /// </summary>
    public enum FMInterpolationOrder
    {
    }

    public enum BndSourceType
    {
    }

    public enum ContentType
    {
    }

    public enum ExtentOption
    {
    }

    public enum FloodDryTreatment
    {
    }

    public enum InterpolationOption
    {
    }
}
