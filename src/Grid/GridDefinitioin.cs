/*
 * Defines a rotated rectangular grid in projected map coordinates from an origin, an upper-right
 * corner, a rotation and cell sizes, and converts points between map coordinates and grid node or
 * cell indices. Property setters record old values with the undo manager. Outside a transaction,
 * each setter recomputes the geometry and raises GridDefinitionChanged at once; inside one,
 * PushTransactionEndNotification defers that work to the transaction's end. CalculateWorkArea must
 * run before the transforms, since it fills the unit vectors, determinant, node counts and lookup
 * tables they read. The rest derives land elevations for edge cells, builds grid topography data,
 * and reads and writes coarse and optional fine bathymetry files through the DFS library.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.DataModule.Topography;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Projections;
using LANNOLOR.UndoRedoManager;
using LANNOLOR.UndoRedoManager.Interface;

namespace LANNOLOR.Flooding.DataModule.Grid
{
    using UndoRedoManager = global::LANNOLOR.UndoRedoManager.UndoRedoManager;

    /// <summary>
    /// Grid definition object.
    /// </summary>
    public class GridDefinitioin : IGridDefinition
    {
        /// <summary>
        /// Map X of node column j on the first node row; adding XjLookup[k] gives node (j, k), e.g.
        /// 10 m cells with no rotation and origin X 0 give XiLookup[3] = 30 and XjLookup[k] = 0.
        /// </summary>
        public double[] XiLookup { get; private set; }
        public double[] XjLookup { get; private set; }
        /// <summary>
        /// YiLookup and YjLookup play the same roles for map Y: absolute per column, offset per
        /// row.
        /// </summary>
        public double[] YiLookup { get; private set; }
        public double[] YjLookup { get; private set; }

        /// <summary>
        /// Index 0 is the unit vector along grid columns (j) and index 1 along grid rows (k), both
        /// in map space.
        /// </summary>
        private readonly Position2D[] _unitVectors;
        /// <summary>
        /// Corners in order: origin, end of the k axis, opposite corner, end of the j axis.
        /// </summary>
        private readonly Position2D[] _workArea;
        /// <summary>
        /// Cached terms of the inverse rotation used by every map-to-grid transform; filled only by
        /// CalculateWorkArea.
        /// </summary>
        private double _dDeterminant;
        private double _dAx;
        private double _dAy;

        /// <summary>
        /// Projection string handed to MapProjection when converting between projected and
        /// geographic coordinates; ReadingDfs2File overwrites it with the file's WKT.
        /// </summary>
        private string _mapProj;
        [Browsable(false)]
        public string MapProj
        {
            get { return _mapProj; }
            set { _mapProj = value; }
        }
        private double _easting;
        [DisplayName("Origin X")]
        [Description("Origin X")]//<summary>Origin X</summary>
        public double Easting
        {
            get { return _easting; }
            set
            {
                // Assigning the current value returns early, so it adds no undo entry and raises
                // no event.
                if (_easting == value) return;
                // The undo entry re-assigns through this setter, so an undo or redo recomputes and
                // notifies like a normal edit.
                UndoRedoManager.Instance().Push(item => Easting = item, _easting);
                _easting = value;
                // Inside an open transaction the recompute and event are skipped here;
                // OnTransactionEnd does them once when the transaction ends.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _easting, "Easting"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _northing;
        [DisplayName("Origin Y")]
        [Description("Origin Y")]//<summary>Origin Y</summary>
        public double Northing
        {
            get { return _northing; }
            set
            {
                if (_northing == value) return;
                UndoRedoManager.Instance().Push(item => Northing = item, _northing);
                _northing = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _northing, "Northing"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _upperRightEasting;
        [Description("Upper right X")]//<summary>Upper right X /// </summary>
        [DisplayName("Upper right X")]
        public double UpperRightEasting
        {
            get { return _upperRightEasting; }
            set
            {
                if (_upperRightEasting == value) return;
                UndoRedoManager.Instance().Push(item => UpperRightEasting = item, _upperRightEasting);
                _upperRightEasting = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _upperRightEasting, "UpperRightEasting"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _upperRightNorthing;
        [DisplayName("Upper right Y")]
        [Description("Upper right Y")]//<summary>Upper right Y</summary>
        public double UpperRightNorthing
        {
            get { return _upperRightNorthing; }
            set
            {
                if (_upperRightNorthing == value) return;
                UndoRedoManager.Instance().Push(item => UpperRightNorthing = item, _upperRightNorthing);
                _upperRightNorthing = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _upperRightNorthing, "UpperRightNorthing"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _projNYCRotation;
        [Description("Rotation (in degree)")] //<summary>Rotation (in degree) /// </summary>
        [DisplayName("Rotation (in degree)")]
        public double ProjNYCRotation
        {
            get { return _projNYCRotation; }
            set
            {
                // Degrees; a positive angle turns the grid axes clockwise, e.g. 90 gives a column
                // axis of (0, -1) and a row axis of (1, 0).
                if (_projNYCRotation == value) return;
                UndoRedoManager.Instance().Push(item => ProjNYCRotation = item, _projNYCRotation);
                _projNYCRotation = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _projNYCRotation, "ProjNYCRotation"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _cellXSpacing;
        [Description("Cell size X")]//<summary>Cell size X /// </summary>
        [DisplayName("Cell size X")]
        public double CellXSpacing
        {
            get { return _cellXSpacing; }
            set
            {
                // Divides every map-to-grid transform, so zero spacing makes grid coordinates
                // infinite or NaN.
                if (_cellXSpacing == value) return;
                UndoRedoManager.Instance().Push(item => CellXSpacing = item, _cellXSpacing);
                _cellXSpacing = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _cellXSpacing, "CellXSpacing"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _cellYSpacing;
        [DisplayName("Cell size Y")]
        [Description("Cell size Y")]//<summary>Cell size Y</summary>
        public double CellYSpacing
        {
            get { return _cellYSpacing; }
            set
            {
                if (_cellYSpacing == value) return;
                UndoRedoManager.Instance().Push(item => CellYSpacing = item, _cellYSpacing);
                _cellYSpacing = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _cellYSpacing, "CellYSpacing"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private int _coarseFineCellSpacingRatio;
        [DisplayName("Coarse/fine cell size ratio")]
        [Description("Coarse/fine cell size ratio")]//<summary>Coarse/fine cell size ratio</summary>
        public int CoarseFineCellSpacingRatio
        {
            get { return _coarseFineCellSpacingRatio; }
            set
            {
                // The ratio only takes effect when a fine grid is generated or written; the
                // recompute below always builds the coarse grid.
                if (_coarseFineCellSpacingRatio == value) return;
                UndoRedoManager.Instance().Push(item => CoarseFineCellSpacingRatio = item, _coarseFineCellSpacingRatio);
                _coarseFineCellSpacingRatio = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    CalculateWorkArea(false);
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _coarseFineCellSpacingRatio, "CoarseFineCellSpacingRatio"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private int _landValueOption;
        [DisplayName("Elevation option")]
        [Description("Elevation option")]
        public int LandValueOption
        {
            get { return _landValueOption; }
            set
            {
                // Option 0 sets land to LandValueRelative above the bathymetry maximum; any other
                // value uses LandValue directly.
                if (_landValueOption == value) return;
                UndoRedoManager.Instance().Push(item => LandValueOption = item, _landValueOption);
                _landValueOption = value;
                // Land settings do not change geometry, so unlike the geometric setters this one
                // skips CalculateWorkArea.
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _landValueOption, "LandValueOption"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _landValueRelative;
        [Description("Specified value")]//<summary>Specified value</summary>
        [DisplayName("Specified value")]
        public double LandValueRelative
        {
            get { return _landValueRelative; }
            set
            {
                if (_landValueRelative == value) return;
                UndoRedoManager.Instance().Push(item => LandValueRelative = item, _landValueRelative);
                _landValueRelative = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _landValueRelative, "LandValueRelative"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _landValue;
        public event EventHandler<FloodingDataChangedEventArgs> GridDefinitionChanged;

        [Description("Land value")]//<summary>Land value/// </summary>
        [DisplayName("Land value")]
        public double LandValue
        {
            get { return _landValue; }
            set
            {
                if (_landValue == value) return;
                UndoRedoManager.Instance().Push(item => LandValue = item, _landValue);
                _landValue = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _landValue, "LandValue"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Node counts along j and k; cells number one fewer. Set to coarse counts by
        /// CalculateWorkArea and by ReadingDfs2File.
        /// </summary>
        [Browsable(false)]
        public int XPoints { get; set; }
        [Browsable(false)]
        public int YPoints { get; set; }

        private int _boundaryWidth;
        [DisplayName("Width of boundary (number of cells)")] //<summary>Width of boundary (number of cells) /// </summary>
        [Description("Width of boundary (number of cells)")] //<summary>Width of boundary (number of cells) /// </summary>
        public int BoundaryWidth
        {
            get { return _boundaryWidth; }
            set
            {
                if (_boundaryWidth == value) return;
                UndoRedoManager.Instance().Push(item => BoundaryWidth = item, _boundaryWidth);
                _boundaryWidth = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _boundaryWidth, "BoundaryWidth"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        private double _indent;
        [Description("Topography indentation below surroundings")]//<summary>Topography indentation below surroundings /// </summary>
        [DisplayName("Topography indentation below surroundings")]
        public double Indent
        {
            get { return _indent; }
            set
            {
                if (_indent == value) return;
                UndoRedoManager.Instance().Push(item => Indent = item, _indent);
                _indent = value;
                if (!UndoRedoManager.Instance().IsDisableUndoRecord && UndoRedoManager.Instance().CurTransaction == null)
                {
                    // Listeners see the name "TopographIndentation" here, not the property name.
                    FireGridDefinitionChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Change, _indent, "TopographIndentation"));
                    TypeDescriptor.Refresh(this);
                }
            }
        }

        /// <summary>
        /// Result of the last CalculateWorkArea call; it never changes anywhere else.
        /// </summary>
        private bool _isGridValid;
        public Position2D[] WorkArea { get { return _workArea; } }
        public bool IsGridValid { get { return _isGridValid; } }

        /// <summary>
        /// Defaults give 10 m cells, no refinement and absolute land elevation 10. Unit vectors
        /// stay unset until CalculateWorkArea runs.
        /// </summary>
        public GridDefinitioin()
        {
            _cellXSpacing = 10;
            _cellYSpacing = 10;
            _coarseFineCellSpacingRatio = 1;
            _landValueOption = 1;
            _landValueRelative = 10;
            _landValue = 10;
            _mapProj = "NON-UTM";

            _unitVectors = new Position2D[2];
            _workArea = new Position2D[4];

            _boundaryWidth = 3;
            _indent = 0.5;
        }

        #region Undo

        /// <summary>
        /// Needs an open transaction, because it reads CurTransaction without a null check. Pushing
        /// itself makes undo and redo register the end handler again.
        /// </summary>
        public void PushTransactionEndNotification(string info = "Transaction")
        {
            UndoRedoManager.Instance().Push(PushTransactionEndNotification, info);
            UndoRedoManager.Instance().CurTransaction.TransactionInfo = info;
            UndoRedoManager.Instance().CurTransaction.TransactionEnd += OnTransactionEnd;
        }

        /// <summary>
        /// Runs once for the whole transaction in place of each setter's own recompute and
        /// notification.
        /// </summary>
        private void OnTransactionEnd(object sender, UndoEventArgs<string> e)
        {
            CalculateWorkArea(false);
            var args = new FloodingDataChangedEventArgs(FloodingDataChangedAction.ChangeInComplexData, this, e.Data);
            FireGridDefinitionChanged(args);
            TypeDescriptor.Refresh(this);

            // Unsubscribing keeps the handler from firing again on a later end of the same
            // transaction.
            UndoRedoManager.Instance().CurTransaction.TransactionEnd -= OnTransactionEnd;
        }

        /// <summary>
        /// Reads the event once and invokes it only when it has subscribers.
        /// </summary>
        private void FireGridDefinitionChanged(FloodingDataChangedEventArgs args)
        {
            if (GridDefinitionChanged != null)
                GridDefinitionChanged(this, args);
        }

        #endregion

        /// <summary>
        /// Sizes the column lookups (Xi, Yi) to nXPoints and the row lookups (Xj, Yj) to nYPoints,
        /// replacing them with new arrays when the condition holds.
        /// </summary>
        private void CheckBuffers(int nXPoints, int nYPoints)
        {
            if (XiLookup == null ||
                XjLookup == null ||
                YiLookup == null ||
                YiLookup != null ||
                XiLookup.Length != nXPoints || XjLookup.Length != nYPoints || YiLookup.Length != nXPoints || YjLookup.Length != nYPoints)
            {
                XiLookup = new double[nXPoints];
                YiLookup = new double[nXPoints];

                XjLookup = new double[nYPoints];
                YjLookup = new double[nYPoints];
            }
        }

        /// <summary>
        /// Returns false and marks the grid invalid when the upper-right corner does not lie
        /// strictly in the positive quadrant of the grid axes. Otherwise it sets the node counts
        /// and corners and fills the lookups at either coarse or fine resolution.
        /// </summary>
        public bool CalculateWorkArea(bool generateFineGrid)
        {
            // The angle is negated, so u0 = (cos θ, -sin θ) and u1 = (sin θ, cos θ); both have
            // unit length.
            _unitVectors[0].X = Math.Cos(-_projNYCRotation * Math.PI / 180.0);
            _unitVectors[0].Y = Math.Sin(-_projNYCRotation * Math.PI / 180.0);
            _unitVectors[1].X = Math.Cos(-_projNYCRotation * Math.PI / 180.0 + Math.PI / 2);
            _unitVectors[1].Y = Math.Sin(-_projNYCRotation * Math.PI / 180.0 + Math.PI / 2);
            // The axes are orthonormal, so this determinant comes out as 1 up to rounding. The
            // transforms still divide by it.
            _dDeterminant = _unitVectors[0].X * _unitVectors[1].Y - _unitVectors[1].X * _unitVectors[0].Y;
            // These fold the origin into the inverse, so a transform of the origin itself gives
            // (0, 0).
            _dAx = -_easting * _unitVectors[1].Y + _northing * _unitVectors[1].X;
            _dAy = -_northing * _unitVectors[0].X + _easting * _unitVectors[0].Y;

            double fUrEastingGrid, fUrNorthingGrid;
            // Gives the corner in cell units, e.g. origin (0, 0), no rotation, 10 m cells and
            // corner (95, 40) give (9.5, 4.0).
            TransformToGridCoords(_upperRightEasting, _upperRightNorthing, out fUrEastingGrid, out fUrNorthingGrid);
            // NaN or non-positive values mean the corner sits at, left of, or below the origin
            // along the grid axes, so no grid can span them.
            if (double.IsNaN(fUrEastingGrid) || double.IsNaN(fUrNorthingGrid) || fUrEastingGrid <= 0 || fUrNorthingGrid <= 0)
            {
                _isGridValid = false;
                return false;
            }
            fUrEastingGrid = MathBasics.TrimDouble(fUrEastingGrid);
            fUrNorthingGrid = MathBasics.TrimDouble(fUrNorthingGrid);

            // Rounds partial cells up and adds one because these count nodes, e.g. 9.5 gives 11
            // and 4.0 gives 5.
            var pointsX = (int)Math.Ceiling(fUrEastingGrid) + 1;
            var pointsY = (int)Math.Ceiling(fUrNorthingGrid) + 1;
            XPoints = pointsX;
            YPoints = pointsY;

            // Extents come from the rounded node counts, so the work area can reach past the
            // requested corner (100 × 40 in the example rather than 95 × 40).
            var totalX = (pointsX - 1) * _cellXSpacing;
            var totalY = (pointsY - 1) * _cellYSpacing;

            // Corners 1 and 3 step from the origin along the row and column axes; corner 2 adds
            // both steps.
            _workArea[0].X = _easting;
            _workArea[0].Y = _northing;
            _workArea[1].X = _easting + totalY * _unitVectors[1].X;
            _workArea[1].Y = _northing + totalY * _unitVectors[1].Y;
            _workArea[3].X = _easting + totalX * _unitVectors[0].X;
            _workArea[3].Y = _northing + totalX * _unitVectors[0].Y;
            _workArea[2].X = _workArea[3].X + totalY * _unitVectors[1].X;
            _workArea[2].Y = _workArea[3].Y + totalY * _unitVectors[1].Y;

            // The work area and XPoints/YPoints stay coarse; only the lookup sizes and spacing
            // change for the fine grid.
            double cellXSpacing = _cellXSpacing;
            double cellYSpacing = _cellYSpacing;
            if (generateFineGrid)
            {
                // Each coarse interval splits into ratio parts, e.g. 11 nodes at 10 m with ratio 2
                // become 21 nodes at 5 m.
                pointsX = (pointsX - 1) * _coarseFineCellSpacingRatio + 1;
                pointsY = (pointsY - 1) * _coarseFineCellSpacingRatio + 1;
                cellXSpacing = _cellXSpacing / _coarseFineCellSpacingRatio;
                cellYSpacing = _cellYSpacing / _coarseFineCellSpacingRatio;
            }
            CheckBuffers(pointsX, pointsY);
            // Always false after CheckBuffers has just sized the arrays.
            if (XiLookup.Length != pointsX || XjLookup.Length != pointsY || YiLookup.Length != pointsX || YjLookup.Length != pointsY) { _isGridValid = false; return false; }

            // Map-space displacement of one step along j (column) and along k (row).
            double columnStepX = cellXSpacing * _unitVectors[0].X;
            double rowStepX = cellYSpacing * _unitVectors[1].X;
            double columnStepY = cellXSpacing * _unitVectors[0].Y;
            double rowStepY = cellYSpacing * _unitVectors[1].Y;

            // Column lookups include the origin, so they hold absolute coordinates.
            for (var j = 0; j < pointsX; j++)
            {
                XiLookup[j] = _easting + j * columnStepX;
                YiLookup[j] = _northing + j * columnStepY;
            }

            // Row lookups hold offsets only; the origin is already counted in the column lookups.
            for (var k = 0; k < pointsY; k++)
            {
                XjLookup[k] = k * rowStepX;
                YjLookup[k] = k * rowStepY;
            }

            _isGridValid = true;

            return true;
        }

        /// <summary>
        /// Fractional node coordinates: offset from the origin projected onto each axis, divided by
        /// the cell size. The origin gives (0, 0), one cell along u0 gives (1, 0).
        /// </summary>
        public void TransformToGridCoords(double Xin, double Yin, out double Xout, out double Yout)
        {
            Xout = (Xin * _unitVectors[1].Y - Yin * _unitVectors[1].X + _dAx) / _dDeterminant / _cellXSpacing;
            Yout = (Yin * _unitVectors[0].X - Xin * _unitVectors[0].Y + _dAy) / _dDeterminant / _cellYSpacing;
        }

        /// <summary>
        /// Casting truncates toward zero, so -0.7 gives 0, the same as 0.7; the result is not
        /// clamped to the grid.
        /// </summary>
        public void TransformToGridJK(double Xin, double Yin, out int Jout, out int Kout)
        {
            Jout = (int)((Xin * _unitVectors[1].Y - Yin * _unitVectors[1].X + _dAx) / _dDeterminant / _cellXSpacing);
            Kout = (int)((Yin * _unitVectors[0].X - Xin * _unitVectors[0].Y + _dAy) / _dDeterminant / _cellYSpacing);
        }

        public void TransformToInGridJK(double Xin, double Yin, out int Jout, out int Kout)
        {
            Jout = (int)((Xin * _unitVectors[1].Y - Yin * _unitVectors[1].X + _dAx) / _dDeterminant / _cellXSpacing);
            Kout = (int)((Yin * _unitVectors[0].X - Xin * _unitVectors[0].Y + _dAy) / _dDeterminant / _cellYSpacing);
            // Clamps to the cell range 0..XPoints-2 (and 0..YPoints-2), so points outside the grid
            // snap to the nearest edge cell.
            Jout = Math.Max(Jout, 0); Jout = Math.Min(Jout, XPoints - 2);
            Kout = Math.Max(Kout, 0); Kout = Math.Min(Kout, YPoints - 2);
        }

        /// <summary>
        /// Same rotation as TransformToGridCoords without dividing by the spacing, so results are
        /// distances along the axes in map units.
        /// </summary>
        public void TransformToBathymetryCoords(double Xin, double Yin, out double Xout, out double Yout)
        {
            Xout = (Xin * _unitVectors[1].Y - Yin * _unitVectors[1].X + _dAx) / _dDeterminant;
            Yout = (Yin * _unitVectors[0].X - Xin * _unitVectors[0].Y + _dAy) / _dDeterminant;
        }

        /// <summary>
        /// Adding 0.5 before truncating rounds to the nearest node for non-negative input, e.g. 3.6
        /// gives 4; -0.7 gives 0.
        /// </summary>
        public void TransformToCellCenter(double Xin, double Yin, out int Xout, out int Yout)
        {
            double fInX, fInY;
            TransformToGridCoords(Xin, Yin, out fInX, out fInY);
            Xout = (int)(fInX + 0.5);
            Yout = (int)(fInY + 0.5);
        }

        /// <summary>
        /// Inverse of TransformToGridCoords for whole nodes: origin + j·dx·u0 + k·dy·u1.
        /// </summary>
        public void TransformToGeoCoords(int j, int k, out double Xout, out double Yout)
        {
            var xSpacing = j * _cellXSpacing;
            var ySpacing = k * _cellYSpacing;
            Xout = ySpacing * _unitVectors[1].X + xSpacing * _unitVectors[0].X + _easting;
            Yout = ySpacing * _unitVectors[1].Y + xSpacing * _unitVectors[0].Y + _northing;
        }

        public void TransformToInGridGeoCoords(int j, int k, out double Xout, out double Yout)
        {
            j = Math.Max(j, 0); j = Math.Min(j, XPoints - 2);
            k = Math.Max(k, 0); k = Math.Min(k, YPoints - 2);
            // After clamping, the second-last index becomes the last node, e.g. with XPoints = 11
            // both 9 and 50 map to node 10; -3 maps to 0.
            if (j == XPoints - 2) j++;
            if (k == YPoints - 2) k++;
            var xSpacing = j * _cellXSpacing;
            var ySpacing = k * _cellYSpacing;
            Xout = ySpacing * _unitVectors[1].X + xSpacing * _unitVectors[0].X + _easting;
            Yout = ySpacing * _unitVectors[1].Y + xSpacing * _unitVectors[0].Y + _northing;
        }

        /// <summary>
        /// Xout gets the column and Yout the row of a row-major index.
        /// </summary>
        public void IndexToCellCenter(int nIndex, out double Xout, out double Yout)
        {
            // With XPoints = 11, index 25 gives column 3 and row 2.
            int column = nIndex % XPoints;
            int row = nIndex / XPoints;
            Xout = column;
            Yout = row;
        }

        public int TransformToBathymetryIndex(double dX, double dY)
        {
            double dValueX, dValueY;
            TransformToBathymetryCoords(dX, dY, out dValueX, out dValueY);
            dValueX /= _cellXSpacing;
            dValueY /= _cellYSpacing;
            // Rounds to the nearest node, as TransformToCellCenter does.
            int j = (int)(dValueX + 0.5);
            int k = (int)(dValueY + 0.5);

            // Nodes outside the node range return -1 instead of an index.
            if (j < 0 || j >= XPoints ||
                k < 0 || k >= YPoints)
                return -1;

            // Row-major over nodes, XPoints per row, e.g. j = 3, k = 2, XPoints = 11 give 25.
            return k * XPoints + j;
        }

        /// <summary>
        /// Returns null when CalculateWorkArea reports an invalid grid; otherwise the new
        /// GridTopoData is built from the lookups just computed.
        /// </summary>
        public IGridTopoData MakeGrid(bool generateFineGrid = false)
        {
            if (!CalculateWorkArea(generateFineGrid)) { return null; }

            GridTopoData grid = new GridTopoData();
            // The ratio is passed only for a fine grid; null marks a coarse one.
            int? ratio = null;
            if (generateFineGrid)
            {
                ratio = _coarseFineCellSpacingRatio;
            }
            grid.UpdateGridTopoData(XiLookup, XjLookup, YiLookup, YjLookup,ratio);
            return grid;
        }

        /// <summary>
        /// Raises the outer ring of cells to the land elevation, except cells that lie on a
        /// boundary returned by BathyIndexOnBoundary. Then copies every cell equal to that
        /// elevation to its block of the fine array, when one is given. A null bathyValues does
        /// nothing.
        /// </summary>
        public void SetLandValues(IM21BoundaryList boundaries, float[] bathyValues, float bathyMax, float[] fineBathyValues = null)
        {
            if (bathyValues == null)
                return;

            // Option 0 puts land LandValueRelative above bathyMax, e.g. 10 above a maximum of 3.5
            // gives 13.5; other options use LandValue.
            float landElevation = (float)_landValue;
            if (LandValueOption == 0) //max
            {
                landElevation = (float)_landValueRelative + bathyMax;
            }

            HashSet<int> boundaryBathIndex = BathyIndexOnBoundary(boundaries);

            // Cells are indexed row-major with XPoints - 1 cells per row, one fewer than the
            // node-based indexing of TransformToBathymetryIndex.
            int size = bathyValues.Length;
            int cellsPerRow = XPoints - 1;

            int cellRows = YPoints - 1;
            // First cell row (indices 0..cellsPerRow-1) and, via j2, last cell row counted back
            // from the array end.
            for (int i = 0; i < cellsPerRow; i++)
            {
                int j = i;
                if (!boundaryBathIndex.Contains(j))
                {
                    bathyValues[j] = landElevation;
                }
                int j2 = size - cellsPerRow + i;

                if (!boundaryBathIndex.Contains(j2))
                {
                    bathyValues[j2] = landElevation;
                }
            }
            // First and last cell of each row, e.g. with 10 cells per row, row 2 gives 20 and 29.
            for (int i = 0; i < cellRows; i++)
            {
                int j = i * cellsPerRow;
                if (!boundaryBathIndex.Contains(j))
                {
                    bathyValues[j] = landElevation;
                }
                int j2 = i * cellsPerRow + (cellsPerRow - 1);

                if (!boundaryBathIndex.Contains(j2))
                {
                    bathyValues[j2] = landElevation;
                }
            }

            if (fineBathyValues != null)
            {
                int cellsPerFineRow = cellsPerRow * CoarseFineCellSpacingRatio;
                // Land cells are found by comparing with landElevation, so an interior cell that
                // already holds exactly that value is copied to the fine grid too.
                for (int i = 0; i < bathyValues.Length; i++)
                {
                    if (bathyValues[i] == landElevation)
                    {
                        // Cell i sits at row i / cellsPerRow, column i % cellsPerRow; both are scaled
                        // by the ratio to give the top-left fine cell of its block.
                        int j = i / cellsPerRow * CoarseFineCellSpacingRatio;
                        int k = i % cellsPerRow * CoarseFineCellSpacingRatio;
                        // Example: 10 cells per row and ratio 2 turn cell 23 (row 2, column 3)
                        // into fine index 4·20 + 6 = 86, filling 86, 87, 106 and 107.
                        int index = j * cellsPerFineRow + k;
                        for (int j2 = 0; j2 < CoarseFineCellSpacingRatio; j2++)
                        {
                            for (int k2 = 0; k2 < CoarseFineCellSpacingRatio; k2++)
                            {
                                int index2 = index + k2;
                                fineBathyValues[index2] = landElevation;
                            }
                            index += cellsPerFineRow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the cell indices of edge cells covered by boundaries lying along one grid edge.
        /// The bottom, top, right and left edges are each handled in a separate pass. Both
        /// endpoints of a boundary must fall on the same edge in different cells, or it is skipped.
        /// </summary>
        private HashSet<int> BathyIndexOnBoundary(IM21BoundaryList boundaries)
        {
            var cellsPerRow = XPoints - 1;
            var cellRows = YPoints - 1;

            var set = new HashSet<int>();

            foreach (var boundary in boundaries.Values)
            {
                int j1, k1, j2, k2, tmp;
                // Clamping means endpoints outside the grid snap onto the nearest edge cell, so a
                // line drawn just beyond an edge still counts for that edge.
                TransformToInGridJK(boundary.FromX, boundary.FromY, out j1, out k1);
                TransformToInGridJK(boundary.ToX, boundary.ToY, out j2, out k2);
                // First cell row: both ends in row 0, different columns; the column index is also
                // the cell index.
                if (!(j1 != j2 && k1 == 0 && k2 == 0)) continue;
                if (j1 > j2)
                {
                    tmp = j1;
                    j1 = j2;
                    j2 = tmp;
                }
                for (int j = j1; j <= j2; j++)
                {
                    if (!set.Contains(j))
                    {
                        set.Add(j);
                    }
                }
            }

            foreach (var boundary in boundaries.Values)
            {
                int j1, k1, j2, k2, tmp;
                TransformToInGridJK(boundary.FromX, boundary.FromY, out j1, out k1);
                TransformToInGridJK(boundary.ToX, boundary.ToY, out j2, out k2);
                // cellRows - 1 is the last cell row, matching the clamp in TransformToInGridJK.
                if (!(j1 != j2 && k1 == cellRows - 1 && k2 == cellRows - 1)) continue;
                if (j1 > j2)
                {
                    tmp = j1;
                    j1 = j2;
                    j2 = tmp;
                }
                // Example: 10 cells per row and 4 rows give 30; a boundary from column 2 to 6 adds
                // 32..36.
                int lastRowStart = (cellRows - 1) * cellsPerRow;
                for (int j = j1; j <= j2; j++)
                {
                    if (!set.Contains(lastRowStart + j))
                    {
                        set.Add(lastRowStart + j);
                    }
                }
            }

            foreach (var boundary in boundaries.Values)
            {
                int j1, k1, j2, k2, tmp;
                TransformToInGridJK(boundary.FromX, boundary.FromY, out j1, out k1);
                TransformToInGridJK(boundary.ToX, boundary.ToY, out j2, out k2);
                // Last cell column: both ends in column cellsPerRow - 1, different rows.
                if (!(k1 != k2 && j1 == cellsPerRow - 1 && j2 == cellsPerRow - 1)) continue;
                if (k1 > k2)
                {
                    tmp = k1;
                    k1 = k2;
                    k2 = tmp;
                }
                for (int k = k1; k <= k2; k++)
                {
                    // Last cell of row k, e.g. 10 cells per row and k = 2 give 29.
                    var cellIndex = cellsPerRow * (k + 1) - 1;
                    if (!set.Contains(cellIndex))
                    {
                        set.Add(cellIndex);
                    }
                }
            }
            foreach (var boundary in boundaries.Values)
            {
                int j1, k1, j2, k2, tmp;
                TransformToInGridJK(boundary.FromX, boundary.FromY, out j1, out k1);
                TransformToInGridJK(boundary.ToX, boundary.ToY, out j2, out k2);
                // First cell column: both ends in column 0, different rows; the row's first cell
                // is cellsPerRow·k.
                if (!(k1 != k2 && j1 == 0 && j2 == 0)) continue;
                if (k1 > k2)
                {
                    tmp = k1;
                    k1 = k2;
                    k2 = tmp;
                }
                for (int k = k1; k <= k2; k++)
                {
                    int cellIndex = cellsPerRow * k;
                    if (!set.Contains(cellIndex))
                    {
                        set.Add(cellIndex);
                    }
                }
            }

            return set;
        }

        /// <summary>
        /// Does nothing when the path is empty or the file is missing. Fields are written directly,
        /// bypassing the setters, so no undo entry is recorded, no event fires and the work area is
        /// not recomputed here.
        /// </summary>
        public void ReadingDfs2File(string gridFilePath, string fineGridFilePath = null)
        {
            if (string.IsNullOrEmpty(gridFilePath) || !System.IO.File.Exists(gridFilePath)) return;

            var bathymetryFile = DfsFileFactory.Dfs2FileOpen(gridFilePath);

            // The file is closed even when reading its header throws.
            try
            {
                var spatialAxis = (IDfsAxisEqD2)bathymetryFile.SpatialAxis;
                _cellXSpacing = spatialAxis.Dx;
                _cellYSpacing = spatialAxis.Dy;
                // The file axis counts cells; the grid counts nodes, hence one more.
                XPoints = spatialAxis.XCount + 1;
                YPoints = spatialAxis.YCount + 1;

                var fileInfo = bathymetryFile.FileInfo;

                // The file's origin longitude and latitude are converted to projected coordinates
                // with the file's own projection.
                _mapProj = fileInfo.Projection.WKTString;
                double proj_E_orig, proj_N_orig;
                MapProjection mapProjection = new MapProjection(MapProj, true);
                mapProjection.Geo2Proj(fileInfo.Projection.Longitude, fileInfo.Projection.Latitude, out proj_E_orig, out proj_N_orig);

                _projNYCRotation = mapProjection.Geo2ProjRotation(fileInfo.Projection.Longitude, fileInfo.Projection.Latitude, fileInfo.Projection.Orientation);
                // The file origin is the first cell centre, so half a cell is subtracted to get
                // the corner node, mirroring the half cell CreateM21Bathymetry adds.
                _easting = proj_E_orig - _cellXSpacing / 2.0;
                _northing = proj_N_orig - _cellYSpacing / 2.0;

                var xMax = spatialAxis.XCount * _cellXSpacing;
                var yMax = spatialAxis.YCount * _cellYSpacing;
                var rotation = _projNYCRotation * Math.PI / 180d;
                // Corner = origin + xMax·u0 + yMax·u1, with u0 = (cos θ, -sin θ) and u1 = (sin θ,
                // cos θ) as in CalculateWorkArea.
                _upperRightEasting = yMax * Math.Sin(rotation) + xMax * Math.Cos(rotation) + _easting;
                _upperRightNorthing = yMax * Math.Cos(rotation) - xMax * Math.Sin(rotation) + _northing;

                // Second custom block, fourth value: where CreateM21Bathymetry writes the land
                // value in its M21_Misc block.
                _landValue = (float)fileInfo.CustomBlocks[1][3];
            }
            finally
            {
                bathymetryFile.Close();
            }

            // Runs after the coarse read because the ratio divides by the coarse cell count.
            ReadingFineDfs2File(fineGridFilePath);
        }

        private void ReadingFineDfs2File(string fineGridFilePath)
        {
            if (string.IsNullOrEmpty(fineGridFilePath) || !System.IO.File.Exists(fineGridFilePath)) return;

            var bathymetryFile = DfsFileFactory.Dfs2FileOpen(fineGridFilePath);
            var spatialAxis = (IDfsAxisEqD2)bathymetryFile.SpatialAxis;

            // Integer division of fine cells by coarse cells, e.g. 20 / 10 gives 2; a non-multiple
            // such as 25 / 10 also gives 2.
            _coarseFineCellSpacingRatio = spatialAxis.XCount / (XPoints - 1);

            bathymetryFile.Close();
        }

        /// <summary>
        /// Does nothing when the path is empty or the data is null. Writes the coarse grid as a
        /// one-step file, then the fine file when its path and data are both given.
        /// </summary>
        public void CreateM21Bathymetry(string gridFilePath, float[] bathyDataArray, string fineGridFilePath = null, float[] fineBathyDataArray = null)
        {
            if (string.IsNullOrEmpty(gridFilePath) || bathyDataArray == null) return;

            var dfsFactory = new DfsFactory();
            var builder = Dfs2Builder.Create("M21 bathymetry file", "LANNOLOR.Flooding", 1);

            double lat, lon;
            // The origin written is the first cell centre, half a cell in from the corner node,
            // which ReadingDfs2File undoes.
            var deltaEasting = _cellXSpacing / 2;
            var deltaNorthing = _cellYSpacing / 2;
            MapProjection mapProjection = new MapProjection(_mapProj, true);
            mapProjection.Proj2Geo(_easting + deltaEasting, _northing + deltaNorthing,
                out lon, out lat);
            var orientation = mapProjection.Proj2GeoRotation(_easting + deltaEasting, _northing + deltaNorthing, _projNYCRotation);

            builder.SetDataType(0);
            builder.SetGeographicalProjection(dfsFactory.CreateProjectionGeoOrigin(_mapProj, lat, lon, orientation));

            builder.SetTemporalAxis(dfsFactory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, new DateTime(2003, 1, 1), 0, 1));
            // Cell counts, one fewer than the node counts, starting at zero with the coarse
            // spacing.
            builder.SetSpatialAxis(dfsFactory.CreateAxisEqD2(eumUnit.eumUmeter, XPoints - 1, 0, _cellXSpacing, YPoints - 1, 0, _cellYSpacing));
            builder.DeleteValueFloat = -1e-30f;
            builder.AddCustomBlock(dfsFactory.CreateCustomBlock("Display Settings", new[] { 1f, 0f, 0f }));
            // The land value goes in at index 3, where ReadingDfs2File reads it back.
            builder.AddCustomBlock(dfsFactory.CreateCustomBlock("M21_Misc", new[] { (float)orientation, -1e-30f, -900f, (float)_landValue, 0f, 0f, 0f }));
            builder.AddDynamicItem("Bathymetry", eumQuantity.Create(eumItem.eumIBedLevel, eumUnit.eumUmeter),
                    DfsSimpleType.Float, DataValueType.Instantaneous);

            builder.CreateFile(gridFilePath);

            var file = builder.GetFile();
            // bathyDataArray is written as the single time step of item 0.
            file.WriteItemTimeStepNext(0, bathyDataArray);
            file.Close();

            CreateM21FineBathymetry(fineGridFilePath, fineBathyDataArray);
        }

        private void CreateM21FineBathymetry(string fineGridFilePath, float[] bathyDataArray)
        {
            if (string.IsNullOrEmpty(fineGridFilePath) || bathyDataArray == null) return;

            var dfsFactory = new DfsFactory();
            var builder = Dfs2Builder.Create("M21 bathymetry file", "LANNOLOR.Flooding", 1);

            double lat, lon;
            MapProjection mapProjection = new MapProjection(_mapProj, true);
            // The fine file origin is the first fine cell centre, half a fine cell in from the
            // corner node, while its orientation is taken at the coarse first cell centre.
            var xSpacing = _cellXSpacing / _coarseFineCellSpacingRatio;
            var ySpacing = _cellYSpacing / _coarseFineCellSpacingRatio;
            mapProjection.Proj2Geo(_easting + xSpacing / 2, _northing + ySpacing / 2,
                out lon, out lat);
            var deltaEasting = _cellXSpacing / 2;
            var deltaNorthing = _cellYSpacing / 2;
            // Fine cell counts, e.g. 10 coarse cells with ratio 2 give 20 cells at half the
            // spacing.
            var pointsX = (XPoints - 1) * _coarseFineCellSpacingRatio;
            var pointsY = (YPoints - 1) * _coarseFineCellSpacingRatio;

            var orientation = mapProjection.Proj2GeoRotation(_easting + deltaEasting, _northing + deltaNorthing, _projNYCRotation);
            builder.SetDataType(0);
            builder.SetGeographicalProjection(dfsFactory.CreateProjectionGeoOrigin(_mapProj, lat, lon, orientation));

            builder.SetTemporalAxis(dfsFactory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, new DateTime(2003, 1, 1), 0, 1));
            builder.SetSpatialAxis(dfsFactory.CreateAxisEqD2(eumUnit.eumUmeter, pointsX, 0, xSpacing, pointsY, 0, ySpacing));
            builder.DeleteValueFloat = -1e-30f;
            builder.AddCustomBlock(dfsFactory.CreateCustomBlock("Display Settings", new[] { 1f, 0f, 0f }));
            // The orientation is rounded to float precision, matching the value stored in the
            // coarse file's block.
            builder.AddCustomBlock(dfsFactory.CreateCustomBlock("M21_Misc", new[] { (double)(float)orientation, -1e-30f, -900d, _landValue, 0d, 0d, 0d }));
            builder.AddDynamicItem("Bathymetry", eumQuantity.Create(eumItem.eumIBedLevel, eumUnit.eumUmeter),
                    DfsSimpleType.Float, DataValueType.Instantaneous);

            builder.CreateFile(fineGridFilePath);

            var file = builder.GetFile();
            file.WriteItemTimeStepNext(0, bathyDataArray);
            file.Close();
        }


    }
}
