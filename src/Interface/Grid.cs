/*
 * Declares the rectangular grid model: a definition holding the grid's placement, spacing and land
 * values, which can build topology, and the built topology with points, bathymetry and grid lines.
 * Conversions between geographic and grid positions return their results through out parameters.
 */
using System;
using System.Collections.Generic;
using GeoAPI.Geometries;

namespace LANNOLOR.Flooding.Interface.DataModule
{
    public interface IGridContainer
    {
        IGridDefinition GridDefinition { get; }
        /// <summary>
        /// Settable, unlike GridDefinition, so built topology can be replaced as a whole.
        /// </summary>
        IGridTopoData GridTopoData { get; set; }
    }

    /// <summary>
    /// The rectangular grid: origin, upper right corner, rotation, cell sizes and land values.
    /// </summary>
    public interface IGridDefinition
    {
        event EventHandler<FloodingDataChangedEventArgs> GridDefinitionChanged;

        string MapProj { get; set; }
        double Easting { get; set; }
        double Northing { get; set; }
        double UpperRightEasting { get; set; }
        double UpperRightNorthing { get; set; }
        double ProjNYCRotation { get; set; }
        double CellXSpacing { get; set; }
        double CellYSpacing { get; set; }
        int CoarseFineCellSpacingRatio { get; set; }
        int LandValueOption { get; set; }
        double LandValueRelative { get; set; }
        double LandValue { get; set; }
        int XPoints { get; set; }
        int YPoints { get; set; }
        int BoundaryWidth { get; set; }
        double Indent { get; set; }
        Position2D[] WorkArea { get; }
        bool IsGridValid { get; }

        /// <summary>
        /// The info label defaults to "Transaction" when a caller gives none.
        /// </summary>
        void PushTransactionEndNotification(string info = "Transaction");
        bool CalculateWorkArea(bool generateFineGrid);
        /// <summary>
        /// Each conversion returns its pair of results through out parameters. The JK variants and
        /// TransformToCellCenter yield int indices, while TransformToGeoCoords and
        /// TransformToInGridGeoCoords go from int indices back to doubles.
        /// </summary>
        void TransformToGridCoords(double Xin, double Yin, out double Xout, out double Yout);
        void TransformToGridJK(double Xin, double Yin, out int Jout, out int Kout);
        void TransformToInGridJK(double Xin, double Yin, out int Jout, out int Kout);
        void TransformToBathymetryCoords(double Xin, double Yin, out double Xout, out double Yout);
        void TransformToCellCenter(double Xin, double Yin, out int Xout, out int Yout);
        void TransformToGeoCoords(int j, int k, out double Xout, out double Yout);
        void TransformToInGridGeoCoords(int j, int k, out double Xout, out double Yout);
        /// <summary>
        /// Takes one int index rather than a j, k pair.
        /// </summary>
        void IndexToCellCenter(int nIndex, out double Xout, out double Yout);
        int TransformToBathymetryIndex(double dX, double dY);
        /// <summary>
        /// generateFineGrid defaults to false here, while CalculateWorkArea takes the same flag
        /// with no default.
        /// </summary>
        IGridTopoData MakeGrid(bool generateFineGrid = false);
        void SetLandValues(IM21BoundaryList boundaries, float[] bathyValues, float bathyMax, float[] fineBathyValues = null);
        void ReadingDfs2File(string gridFilePath, string fineGridFilePath = null);
        /// <summary>
        /// The fine grid path and array are optional and default to null, as the fine arguments of
        /// ReadingDfs2File and SetLandValues do.
        /// </summary>
        void CreateM21Bathymetry(string gridFilePath, float[] bathyDataArray, string fineGridFilePath = null, float[] fineBathyDataArray = null);
    }

    /// <summary>
    /// The grid's corner points, cell centres, work area and grid lines.
    /// </summary>
    public interface IGridTopoData
    {
        bool IsEmpty { get; }
        IPoint[] WorkArea { get; }
        /// <summary>
        /// Nullable int, matching the coarseFineRatio argument of UpdateGridTopoData.
        /// </summary>
        int? CoarseFineRatio { get; }
        Position2D[] XYCoordinates { get; }
        float[] BathymetryValues { get; }
        Position2D[] CellCenterPoints { get; }
        IList<ILineString> HorizantalLines { get; }
        IList<ILineString> VerticalLines { get; }
        float BathyMaxValue { get; set; }
        float BathyMinValue { get; set; }

        float[] GetCoraseBathymetryValues(int ratio);
        void UpdateGridTopoData(double[] XiLookup, double[] XjLookup, double[] YiLookup, double[] YjLookup, int? coarseFineRatio);
        /// <summary>
        /// An overload taking a native handle, not an override of object.ToString.
        /// </summary>
        void ToString(IntPtr hFile);
    }
}
