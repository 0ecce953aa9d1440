/*
 * Builds a structured grid from four coordinate lookup tables and derives from it the node
 * positions, cell centres, a four-corner work area and one boundary line per grid row and column.
 * The line lists then serve as the grid's dimensions: they give the fine row width for
 * block-averaging bathymetry and the cell-centre layout used when the mesh is written out.
 * UpdateGridTopoData must run before the other members, because they read the arrays and line
 * lists it fills. The writer emits the cell centres as nodes and the quads joining neighbouring
 * centres as elements, in text chunks through the PFS wrapper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;

namespace LANNOLOR.Flooding.DataModule.Grid
{
    public class GridTopoData : IGridTopoData
    {
        /// <summary>
        /// Largest number of entries packed into one Nodes_N keyword string; it is also written out
        /// as the maximum node count.
        /// </summary>
        private const int MaxNNodesInFile = 500000;

        /// <summary>
        /// Largest number of entries packed into one Elements_N keyword string.
        /// </summary>
        private const int MaxNElementsInFile = 500000;

        private const int MaxNSegmentsInFile = 500000;

        /// <summary>
        /// True before UpdateGridTopoData has run or after it was given empty lookups.
        /// </summary>
        public bool IsEmpty
        {
            get { return XYCoordinates == null || XYCoordinates.Length == 0; }
        }

        /// <summary>
        /// Holds four points in this order: first node, last node of the first row, last node,
        /// first node of the last row.
        /// </summary>
        public IPoint[] WorkArea { get; private set; }

        public int? CoarseFineRatio { get; private set; }

        public Position2D[] XYCoordinates { get; private set; }

        public float[] BathymetryValues { get; private set; }

        public Position2D[] CellCenterPoints { get; private set; }

        /// <summary>
        /// One line per grid row, from its first to its last node; Count - 1 is the number of cell
        /// rows.
        /// </summary>
        public IList<ILineString> HorizantalLines { get; private set; }

        public IList<ILineString> VerticalLines { get; private set; }

        public float BathyMaxValue { get; set; }

        public float BathyMinValue { get; set; }

        /// <summary>
        /// Averages each ratio by ratio block of fine cells into one coarse value. The fine row
        /// width is VerticalLines.Count - 1 cells. Example: 4 by 4 cells with ratio 2 give 2 by 2 =
        /// 4 values, each the mean of 4 cells. When the counts are not multiples of ratio, integer
        /// division drops the remainder cells. A ratio of zero throws.
        /// </summary>
        public float[] GetCoraseBathymetryValues(int ratio)
        {
            // Worked example for cell index 3 with 4 by 4 cells and ratio 2: coarseNx is 2,
            // firstRow is 2, firstColumn is 2, rowStart is 10, and the block sums cells 10, 11, 14
            // and 15.
            int originalNx = VerticalLines.Count - 1;
            int coarseNx = originalNx / ratio;

            // Whole blocks along each axis, from HorizantalLines.Count - 1 fine rows.
            int count = coarseNx * ((HorizantalLines.Count - 1) / ratio);
            float[] coarseBathymetryValues = new float[count];

            for (int i = 0; i < count; i++)
            {
                int firstRow = (i / coarseNx) * ratio;

                int firstColumn = (i % coarseNx) * ratio;

                // The first element of the block.
                int rowStart = firstRow * originalNx + firstColumn;

                float average = 0;

                for (int j = 0; j < ratio; j++)
                {
                    for (int k = 0; k < ratio; k++)
                    {
                        int curPosition = rowStart + k;

                        average += BathymetryValues[curPosition];
                    }

                    // Steps to the same columns in the next fine row.
                    rowStart = rowStart + originalNx;
                }

                average = average / (ratio * ratio);

                coarseBathymetryValues[i] = average;
            }

            return coarseBathymetryValues;
        }

        /// <summary>
        /// Node (i, j) gets X = XiLookup[i] + XjLookup[j] and Y = YiLookup[i] + YjLookup[j], so
        /// each axis adds its own offset. nx comes from XiLookup and ny from XjLookup, and the Y
        /// tables are read with the same indices, so they need at least nx and ny entries. Both
        /// lookups must be non-empty, or reading the corner nodes fails.
        /// </summary>
        public void UpdateGridTopoData(double[] XiLookup, double[] XjLookup, double[] YiLookup, double[] YjLookup, int? coarseFineRatio)
        {
            CoarseFineRatio = coarseFineRatio;

            int nx = XiLookup.Length;
            int ny = XjLookup.Length;

            XYCoordinates = new Position2D[nx * ny];
            CellCenterPoints = new Position2D[(nx - 1) * (ny - 1)];
            // Only allocated here, so every depth starts at zero; nothing in this method fills it.
            BathymetryValues = new float[(nx - 1) * (ny - 1)];

            int count = 0;
            // Nodes are stored row by row, so node (i, j) is at index j * nx + i.
            for (int j = 0; j < ny; j++)
            {
                for (int i = 0; i < nx; i++)
                {
                    XYCoordinates[count].X = XiLookup[i] + XjLookup[j];
                    XYCoordinates[count].Y = YiLookup[i] + YjLookup[j];
                    count++;
                }
            }

            count = 0;
            for (int j = 0; j < ny - 1; j++)
            {
                for (int i = 0; i < nx - 1; i++)
                {
                    int currentPosition = j * nx + i;

                    // The diagonally opposite corner of the cell; averaging the two corners gives
                    // the centre. Example: with nx = 3, cell (0, 0) uses nodes 0 and 4.
                    int nextPosition = (j + 1) * nx + i + 1;

                    CellCenterPoints[count].X = (XYCoordinates[currentPosition].X + XYCoordinates[nextPosition].X) / 2;

                    CellCenterPoints[count].Y = (XYCoordinates[currentPosition].Y + XYCoordinates[nextPosition].Y) / 2;

                    count++;
                }
            }

            #region Update the bounding box

            int cornerCount = XYCoordinates.Length;

            WorkArea = new IPoint[4];

            WorkArea[0] = new Point(XYCoordinates[0].X, XYCoordinates[0].Y);

            WorkArea[1] = new Point(XYCoordinates[nx - 1].X, XYCoordinates[nx - 1].Y);

            WorkArea[2] = new Point(XYCoordinates[cornerCount - 1].X, XYCoordinates[cornerCount - 1].Y);

            // Index cornerCount - nx is the first node of the last row.
            WorkArea[3] = new Point(XYCoordinates[cornerCount - nx].X, XYCoordinates[cornerCount - nx].Y);

            // One line per grid column, from its node in the first row to its node in the last
            // row.
            VerticalLines = new List<ILineString>(nx);
            for (int j = 0; j < nx; j++)
            {
                double x1 = XYCoordinates[j].X;
                double y1 = XYCoordinates[j].Y;

                double x2 = XYCoordinates[cornerCount - nx + j].X;
                double y2 = XYCoordinates[cornerCount - nx + j].Y;

                VerticalLines.Add(new LineString(new ICoordinate[] { new Coordinate(x1, y1), new Coordinate(x2, y2) }));
            }

            HorizantalLines = new List<ILineString>(ny);
            for (int i = 0; i < ny; i++)
            {
                double x1 = XYCoordinates[i * nx].X;
                double y1 = XYCoordinates[i * nx].Y;

                double x2 = XYCoordinates[i * nx + nx - 1].X;
                double y2 = XYCoordinates[i * nx + nx - 1].Y;

                HorizantalLines.Add(new LineString(new ICoordinate[] { new Coordinate(x1, y1), new Coordinate(x2, y2) }));
            }

            #endregion
        }

        /// <summary>
        /// Writes a MESH section through the PFS wrapper into the open handle. The StringBuilder is
        /// only the buffer for the chunked keyword strings.
        /// </summary>
        public void ToString(IntPtr hFile)
        {
            StringBuilder sb = new StringBuilder();

            // With no cells, writes a section that has all counts at zero and no node or element
            // data.
            if (CellCenterPoints.Length == 0)
            {
                PFSDllWrapper.pfsAddSection(hFile, "MESH");
                PFSDllWrapper.pfsAddKeyword(hFile, "Data", 0);
                PFSDllWrapper.pfsAddKeyword(hFile, "Nodes", 0);
                PFSDllWrapper.pfsAddKeyword(hFile, "Max_Node_Count", MaxNNodesInFile);
                PFSDllWrapper.pfsAddKeyword(hFile, "Elements", 0);
                PFSDllWrapper.pfsAddKeyword(hFile, "Max_Element_Count", MaxNElementsInFile);
                PFSDllWrapper.pfsAddKeyword(hFile, "Segments", 0);
                PFSDllWrapper.pfsAddKeyword(hFile, "Max_Segment_Count", MaxNSegmentsInFile);
                PFSDllWrapper.pfsEndSection(hFile);

                return;
            }

            int numberOfNode = CellCenterPoints.Length;
            // The cell centres form a (VerticalLines.Count - 1) by (HorizantalLines.Count - 1)
            // grid, so quads between neighbouring centres number one fewer on each axis. Example:
            // 4 by 3 nodes give 3 by 2 = 6 centres and 2 by 1 = 2 elements.
            int numberOfElement = (VerticalLines.Count - 2) * (HorizantalLines.Count - 2);
            PFSDllWrapper.pfsAddSection(hFile, "MESH");
            PFSDllWrapper.pfsAddKeyword(hFile, "Node_Count", numberOfNode);
            PFSDllWrapper.pfsAddKeyword(hFile, "Max_Node_Count", MaxNNodesInFile);
            PFSDllWrapper.pfsAddKeyword(hFile, "Element_Count", numberOfElement);
            PFSDllWrapper.pfsAddKeyword(hFile, "Max_Element_Count", MaxNElementsInFile);
            PFSDllWrapper.pfsAddKeyword(hFile, "Segment_Count", 0);
            PFSDllWrapper.pfsAddKeyword(hFile, "Max_Segment_Count", MaxNSegmentsInFile);
            PFSDllWrapper.pfsAddKeyword(hFile, "Tri_Point_Count", numberOfNode);
            PFSDllWrapper.pfsAddKeyword(hFile, "Tri_Element_Count", numberOfNode);

            int count = 0;
            int currentArrayName = 0;
            int currentRead = 0;
            // Invariant culture makes the coordinates use a period as the decimal separator
            // whatever the machine locale.
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;

            count = 0;
            for (; count < numberOfNode; count++)
            {
                Position2D item = CellCenterPoints[count];
                // Each node entry is its index, X, Y and two zeros, separated by spaces.
                sb.AppendFormat(invariantCulture, "{0} {1} {2} {3} {4} ", count, item.X, item.Y, 0, 0);
                currentRead++;
                // Flushes a chunk when it reaches MaxNNodesInFile entries or at the last node,
                // giving keywords Nodes_1, Nodes_2 and so on. Example: 1,200,000 nodes give chunks
                // of 500,000, 500,000 and 200,000. The final flush leaves the builder empty for
                // the element pass.
                if (currentRead == MaxNNodesInFile || count == numberOfNode - 1)
                {
                    currentArrayName++;
                    string keyword = string.Format("Nodes_{0}", currentArrayName);
                    PFSDllWrapper.pfsAddKeyword(hFile, keyword, sb.ToString());
                    sb.Clear();
                    currentRead = 0;
                }
            }

            count = 0;
            currentArrayName = 0;
            currentRead = 0;

            // Equal to one less than the cell-centre count per row, so it matches the element
            // count per row used above.
            int numberOfColumn = VerticalLines.Count - 2;
            int numberOfRow = HorizantalLines.Count - 2;
            for (int j = 0; j < numberOfRow; j++)
            {
                for (int i = 0; i < numberOfColumn; i++)
                {
                    // Each element entry starts with 4 and the element index, then lists four node
                    // indices and ends with the index again and -1.
                    sb.Append(4 + " " + count + " ");

                    // Cell-centre nodes are numbered row by row, numberOfColumn + 1 to a row, so
                    // element (j, i) joins nodes (j, i), (j, i + 1), (j + 1, i + 1) and (j + 1, i).
                    int currentP = j * (numberOfColumn + 1) + i;
                    sb.Append(currentP + " ");

                    int nextP = j * (numberOfColumn + 1) + i + 1;
                    sb.Append(nextP + " ");

                    // Example with numberOfColumn = 2: element (0, 0) joins nodes 0, 1, 4 and 3.
                    int nextAboveP = (j + 1) * (numberOfColumn + 1) + (i + 1);
                    sb.Append(nextAboveP + " ");

                    int aboveP = (j + 1) * (numberOfColumn + 1) + i;
                    sb.Append(aboveP + " ");
                    sb.Append(count + " " + (-1) + " ");

                    currentRead ++;
                    // Chunked like the nodes, as Elements_1, Elements_2 and so on. When
                    // numberOfElement is zero the loop body never runs, so no Elements keyword is
                    // written.
                    if (currentRead == MaxNElementsInFile || count == numberOfElement - 1)
                    {
                        currentArrayName++;
                        string keyword = string.Format("Elements_{0}", currentArrayName);
                        PFSDllWrapper.pfsAddKeyword(hFile, keyword, sb.ToString());
                        sb.Clear();
                        currentRead = 0;
                    }

                    count ++;
                }
            }

            PFSDllWrapper.pfsEndSection(hFile);
        }
    }
}
