/*
 * Exercises the grid definition of a flooding data container. Edits to corners, spacings, rotation
 * and ratio recompute point counts, work area and validity. The tests then check the coordinate
 * transforms, the coarse and fine topography that MakeGrid builds, the mesh text written through
 * the PFS wrapper, land values around the grid edge, and a round trip through a pair of bathymetry
 * files. Every test builds its own container, so no grid state is shared between tests. The
 * expected numbers assume a fresh container's cell spacing of 10.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Flooding.DataModule.Grid;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class GridTests
    {
        /// <summary>
        /// WKT projection text for UTM zone 32N, used as the projected case in the bathymetry round
        /// trip; it must come back character for character, since MapProj is compared with Equal.
        /// </summary>
        internal const string Utm32N = "PROJCS[\"WGS 84 / UTM zone 32N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",9],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";

        /// <summary>
        /// Sets the lower-left corner and then the upper-right corner on the container's own grid
        /// definition and returns that same object. Each assignment is a separate edit outside any
        /// transaction, and callers assert on the state after the last one.
        /// </summary>
        private static IGridDefinition Define(FloodingDataContainer container, double x0, double y0, double x1, double y1)
        {
            IGridDefinition grid = container.GridContainer.GridDefinition;
            grid.Easting = x0;
            grid.Northing = y0;
            grid.UpperRightEasting = x1;
            grid.UpperRightNorthing = y1;
            return grid;
        }

        [Fact]
        public void EditsRecomputeWorkAreaAndPointCounts()
        {
            var container = new FloodingDataContainer();
            // With spacing 10, the 95 wide span is 9.5 cells and is rounded up to 10 cells, giving
            // 11 points and a work-area corner at 1100. The 30 high span is exactly 3 cells,
            // giving 4 points and a corner at 2030.
            IGridDefinition grid = Define(container, 1000, 2000, 1095, 2030);

            Assert.True(grid.IsGridValid);
            Assert.Equal(11, grid.XPoints);
            Assert.Equal(4, grid.YPoints);
            Assert.Equal(1100, grid.WorkArea[2].X, 9);
            Assert.Equal(2030, grid.WorkArea[2].Y, 9);

            // Moving the right edge back onto the left edge leaves a zero width, which the grid
            // reports as invalid.
            grid.UpperRightEasting = 1000;
            Assert.False(grid.IsGridValid);
        }

        [Fact]
        public void TransactionRecomputesOnceAtItsEnd()
        {
            var container = new FloodingDataContainer();
            IGridDefinition grid = container.GridContainer.GridDefinition;
            var notices = new List<FloodingDataChangedEventArgs>();
            grid.GridDefinitionChanged += (sender, e) => notices.Add(e);

            // Inside the transaction the single edits raise no GridDefinitionChanged; only the end
            // notification pushed before commit arrives, and it arrives once.
            container.UndoManager.StartTransaction();
            grid.UpperRightEasting = 50;
            // The tiny excess above 20 adds no cell: 3 Y points means 2 cells of 10, just as 50
            // gives 5 cells and 6 X points.
            grid.UpperRightNorthing = 20.0000000001;
            grid.PushTransactionEndNotification("Resize");
            container.UndoManager.CommitTransaction();

            Assert.Single(notices);
            Assert.Equal(FloodingDataChangedAction.ChangeInComplexData, notices[0].Action);
            Assert.Equal(6, grid.XPoints);
            Assert.Equal(3, grid.YPoints);
            // One Undo takes back the whole transaction and returns to the fresh container's grid,
            // which is not valid.
            container.UndoManager.Undo();
            Assert.False(grid.IsGridValid);
        }

        [Fact]
        public void TransformsMapBetweenMapAndGrid()
        {
            var container = new FloodingDataContainer();
            // A 100 by 100 grid at 100,200 with spacing 10 has 10 cells and 11 points each way.
            IGridDefinition grid = Define(container, 100, 200, 200, 300);
            double x, y;
            int j, k;

            // Grid coordinates are offsets from the origin in cells: (125-100)/10 = 2.5 and
            // (215-200)/10 = 1.5. The JK form keeps the whole part, 2 and 1.
            grid.TransformToGridCoords(125, 215, out x, out y);
            Assert.Equal(2.5, x, 9);
            Assert.Equal(1.5, y, 9);
            grid.TransformToGridJK(125, 215, out j, out k);
            Assert.Equal(new[] { 2, 1 }, new[] { j, k });
            // Points outside the grid are clamped: x 500 goes to the last cell index 9 and y -50
            // goes to 0.
            grid.TransformToInGridJK(500, -50, out j, out k);
            Assert.Equal(new[] { 9, 0 }, new[] { j, k });
            // The cell-centre form rounds instead of truncating, so 2.5 gives 3 and 1.4 gives 1.
            grid.TransformToCellCenter(125, 214, out j, out k);
            Assert.Equal(new[] { 3, 1 }, new[] { j, k });
            grid.TransformToGeoCoords(3, 2, out x, out y);
            Assert.Equal(new[] { 130.0, 220.0 }, new[] { x, y });
            // Both indices are beyond the grid here, and the in-grid form is expected to return
            // the upper-right corner, 200,300.
            grid.TransformToInGridGeoCoords(9, 20, out x, out y);
            Assert.Equal(new[] { 200.0, 300.0 }, new[] { x, y });
            // Bathymetry indices run row by row over the 11 points of each row, so column 3 of row
            // 2 is 2*11+3 = 25. A point left of the origin yields -1.
            Assert.Equal(2 * 11 + 3, grid.TransformToBathymetryIndex(130, 220));
            Assert.Equal(-1, grid.TransformToBathymetryIndex(80, 220));

            // A rotation of 90 turns the grid's x axis to point along negative y, so one cell
            // along x from 100,200 lands at 100,190.
            grid.ProjNYCRotation = 90;
            grid.TransformToGeoCoords(1, 0, out x, out y);
            Assert.Equal(100, x, 9);
            Assert.Equal(190, y, 9);
        }

        [Fact]
        public void MakeGridGivesCornersCentresLinesAndCoarseValues()
        {
            var container = new FloodingDataContainer();
            // With spacing 10 this is 2 by 2 cells and 3 by 3 points; a ratio of 2 makes the fine
            // grid 4 by 4 cells of 5.
            IGridDefinition grid = Define(container, 0, 0, 20, 20);
            grid.CoarseFineCellSpacingRatio = 2;

            // The coarse grid has 9 corner points, with cell 0 centred at 5,5 and cell 3, the
            // top-right one, centred at 15,15. It carries no ratio because the fine grid was not
            // asked for.
            IGridTopoData coarse = grid.MakeGrid();
            Assert.Equal(9, coarse.XYCoordinates.Length);
            Assert.Equal(5, coarse.CellCenterPoints[0].X);
            Assert.Equal(15, coarse.CellCenterPoints[3].Y);
            Assert.Equal(20, coarse.WorkArea[2].X);
            Assert.Null(coarse.CoarseFineRatio);

            IGridTopoData fine = grid.MakeGrid(true);
            Assert.Equal(2, fine.CoarseFineRatio);
            // The fine grid's 4 cells each way are bounded by 5 lines each way, and its first
            // centre sits at half of 5.
            Assert.Equal(5, fine.VerticalLines.Count);
            Assert.Equal(5, fine.HorizantalLines.Count);
            Assert.Equal(2.5, fine.CellCenterPoints[0].X);
            // Filling the 16 fine cells with their own index makes each coarse value traceable.
            // The first 2 by 2 block holds 0, 1, 4 and 5, averaging 2.5, and the next blocks
            // average 4.5, 10.5 and 12.5.
            for (int i = 0; i < fine.BathymetryValues.Length; i++)
            {
                fine.BathymetryValues[i] = i;
            }
            Assert.Equal(new[] { 2.5f, 4.5f, 10.5f, 12.5f }, fine.GetCoraseBathymetryValues(2));
            // 3 by 3 cells with ratio 2: the remainder row and column are dropped.
            Assert.Equal(new[] { 0f }, Define(new FloodingDataContainer(), 0, 0, 30, 30).MakeGrid().GetCoraseBathymetryValues(2));
        }

        [Fact]
        public void ContainerDropsTopographyWhenDefinitionChanges()
        {
            var container = new FloodingDataContainer();
            IGridDefinition grid = Define(container, 0, 0, 20, 20);
            // Stores topography built from the current definition, so the next edit has something
            // to drop.
            container.GridContainer.GridTopoData = grid.MakeGrid();
            Assert.False(container.GridContainer.GridTopoData.IsEmpty);

            // Any change to the definition makes the stored topography stale, and the container is
            // expected to empty it rather than keep values laid out for the old grid.
            grid.CellXSpacing = 5;

            Assert.True(container.GridContainer.GridTopoData.IsEmpty);
        }

        [Fact]
        public void MeshSectionNamesTheCellCentreNodesOfEachElement()
        {
            var container = new FloodingDataContainer();
            // A 3 by 3 cell grid has 9 cell centres, which become the mesh nodes, with 2 by 2
            // quadrangles between them.
            IGridTopoData topo = Define(container, 0, 0, 30, 30).MakeGrid();
            // A fresh file name per run keeps runs apart; the file is written and read back, so
            // the assertions see what reached disk.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfs");

            IntPtr file = PFSDllWrapper.pfsFileNew();
            topo.ToString(file);
            PFSDllWrapper.pfsFileWrite(file, path);
            IntPtr read = PFSDllWrapper.pfsFileRead(path);
            IntPtr mesh = PFSDllWrapper.pfsSectionByNameNum(read, "MESH", 1);

            Assert.Equal(9, PFSDllWrapper.pfsGetKeywordParam(mesh, "Node_Count", 1, 1, 0));
            Assert.Equal(4, PFSDllWrapper.pfsGetKeywordParam(mesh, "Element_Count", 1, 1, 0));
            // The first two nodes are the centres of the first two cells, 5,5 and 15,5.
            Assert.StartsWith("0 5 5 0 0 1 15 5 0 0 ", PFSDllWrapper.pfsGetKeywordParam(mesh, "Nodes_1", 1, 1, ""));
            // Each element names its four nodes counterclockwise. The lower-left element uses
            // nodes 0, 1, 4 and 3, whose centres are 5,5, 15,5, 15,15 and 5,15.
            Assert.Equal("4 0 0 1 4 3 0 -1 4 1 1 2 5 4 1 -1 4 2 3 4 7 6 2 -1 4 3 4 5 8 7 3 -1 ", PFSDllWrapper.pfsGetKeywordParam(mesh, "Elements_1", 1, 1, ""));
            PFSDllWrapper.pfsFileClose(read);
            PFSDllWrapper.pfsFileClose(file);
            File.Delete(path);
        }

        [Fact]
        public void EmptyGridWritesZeroCounts()
        {
            var topo = new GridTopoData();
            topo.UpdateGridTopoData(new[] { 0.0 }, new[] { 0.0 }, new[] { 0.0 }, new[] { 0.0 }, null);

            IntPtr file = PFSDllWrapper.pfsFileNew();
            topo.ToString(file);
            // The section is looked up in the in-memory handle, without writing a file.
            IntPtr mesh = PFSDllWrapper.pfsSectionByNameNum(file, "MESH", 1);

            // The -1 defaults make a missing keyword fail the check, so the zero must come from
            // the written section.
            Assert.Equal(0, PFSDllWrapper.pfsGetKeywordParam(mesh, "Nodes", 1, 1, -1));
            Assert.Equal(0, PFSDllWrapper.pfsGetKeywordParam(mesh, "Elements", 1, 1, -1));
            PFSDllWrapper.pfsFileClose(file);
        }

        [Theory]
        [InlineData(0, 13f)]
        [InlineData(1, 50f)]
        public void LandValuesGoRoundTheEdgeButNotOnBoundaries(int option, float land)
        {
            var container = new FloodingDataContainer();
            IGridDefinition grid = Define(container, 0, 0, 50, 50);
            // Option 0 expects the passed 3 plus LandValueRelative 10, giving 13, and option 1
            // expects the absolute LandValue 50, matching the two InlineData rows.
            grid.LandValueOption = option;
            grid.LandValueRelative = 10;
            grid.LandValue = 50;
            // The 50 by 50 grid has 5 by 5 coarse cells of 10, and ratio 2 gives 10 by 10 fine
            // cells, hence the arrays of 25 and 100.
            grid.CoarseFineCellSpacingRatio = 2;
            var boundaries = container.M21Container.Boundaries;
            // Each segment runs along the middle of one edge through two edge-cell centres; for
            // example, y 5 from x 15 to 25 covers cells 1 and 2 of the bottom row.
            foreach (var ends in new[] { new[] { 15, 5, 25, 5 }, new[] { 15, 45, 25, 45 }, new[] { 45, 15, 45, 25 }, new[] { 5, 15, 5, 25 } })
            {
                IM21Boundary boundary = boundaries.AddNew();
                boundary.FromX = ends[0];
                boundary.FromY = ends[1];
                boundary.ToX = ends[2];
                boundary.ToY = ends[3];
            }
            var coarse = new float[25];
            var fine = new float[100];

            grid.SetLandValues(boundaries, coarse, 3f, fine);

            var landCells = Enumerable.Range(0, 25).Where(i => coarse[i] == land).ToArray();
            // The edge ring has 16 cells. The four boundaries take out 1, 2, 5, 9, 10, 14, 21 and
            // 22, which leaves the corners and their neighbours, while interior cells stay 0.
            Assert.Equal(new[] { 0, 3, 4, 15, 19, 20, 23, 24 }, landCells);
            // Fine cells are 10 to a row. Fine cell 17 is row 1, column 7, inside land cell 3.
            // Fine cell 13 is column 3, inside cell 1 on the bottom boundary. Each of the 8 land
            // cells covers 2 by 2 fine cells, 32 in all.
            Assert.Equal(land, fine[17]);
            Assert.Equal(0, fine[13]);
            Assert.Equal(8 * 4, fine.Count(value => value == land));
        }

        [Theory]
        [InlineData("NON-UTM", 1000, 2000, 30)]
        [InlineData(Utm32N, 600000, 6200000, 15)]
        public void BathymetryFilesGiveTheGridBack(string projection, double x0, double y0, double rotation)
        {
            var container = new FloodingDataContainer();
            IGridDefinition grid = container.GridContainer.GridDefinition;
            grid.MapProj = projection;
            grid.Easting = x0;
            grid.Northing = y0;
            grid.ProjNYCRotation = rotation;
            grid.CellXSpacing = 50;
            grid.CellYSpacing = 25;
            grid.CoarseFineCellSpacingRatio = 3;
            grid.LandValue = 42;
            // The upper-right corner is first set roughly and then snapped to the work-area
            // corner, so the values written span whole cells and can be compared after reading.
            grid.UpperRightEasting = x0 + 400;
            grid.UpperRightNorthing = y0 + 500;
            Position2D corner = grid.WorkArea[2];
            grid.UpperRightEasting = corner.X;
            grid.UpperRightNorthing = corner.Y;
            // Cells are counted from points; the fine array needs ratio squared, 3*3 = 9, values
            // per coarse cell.
            int cells = (grid.XPoints - 1) * (grid.YPoints - 1);
            string coarsePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dfs2");
            string finePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dfs2");

            grid.CreateM21Bathymetry(coarsePath, new float[cells], finePath, new float[cells * 9]);
            // A second, fresh container reads the files, so every value asserted below must come
            // from the files themselves.
            IGridDefinition read = new FloodingDataContainer().GridContainer.GridDefinition;
            read.ReadingDfs2File(coarsePath, finePath);

            Assert.Equal(new[] { 50.0, 25.0 }, new[] { read.CellXSpacing, read.CellYSpacing });
            Assert.Equal(new[] { grid.XPoints, grid.YPoints, 3 }, new[] { read.XPoints, read.YPoints, read.CoarseFineCellSpacingRatio });
            Assert.Equal(x0, read.Easting, 6);
            Assert.Equal(y0, read.Northing, 6);
            Assert.Equal(grid.UpperRightEasting, read.UpperRightEasting, 6);
            Assert.Equal(grid.UpperRightNorthing, read.UpperRightNorthing, 6);
            Assert.Equal(rotation, read.ProjNYCRotation, 9);
            Assert.Equal(42, read.LandValue);
            Assert.Equal(projection, read.MapProj);
            File.Delete(coarsePath);
            File.Delete(finePath);
        }
    }
}
