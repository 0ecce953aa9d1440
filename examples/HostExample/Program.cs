/*
 * Exercises the data module end to end on data of its own and prints each result. It defines a
 * rotated grid, writes its bathymetry to a dfs2 file and reads that file into a second container.
 * It renames an M21 boundary and undoes the rename, then adds an FM boundary. It saves a two-arc
 * mesh definition and its options through one PFS file handle, and validates the setup before and
 * after making the FM boundary time varying. Every step shares one setup except the read-back, and
 * files go to a folder under the temp path.
 */
using System;
using System.IO;
using System.Linq;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;
using LANNOLOR.Flooding.DataModule;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;

namespace LANNOLOR.Flooding.Example
{
    /// <summary>
    /// Plays the host program's part: builds a setup on data of its own and prints what it gets.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string folder = Path.Combine(Path.GetTempPath(), "flooding-example");
            // CreateDirectory does nothing when the folder already exists, so reruns reuse it and
            // overwrite the files.
            Directory.CreateDirectory(folder);
            var setup = new FloodingDataContainer();

            // A small grid, rotated by 20 degrees, written as a bathymetry file and read back.
            IGridDefinition grid = setup.GridContainer.GridDefinition;
            grid.Easting = 1000;
            grid.Northing = 2000;
            grid.ProjNYCRotation = 20;
            grid.UpperRightEasting = 1060;
            grid.UpperRightNorthing = 2040;
            IGridTopoData topo = grid.MakeGrid();
            Console.WriteLine("Grid: {0} x {1} points, {2} cells, valid {3}", grid.XPoints, grid.YPoints, topo.CellCenterPoints.Length, grid.IsGridValid);
            string bathymetry = Path.Combine(folder, "bathymetry.dfs2");
            // Gives one depth per cell centre, falling with its index: the first centre gets -1,
            // the second -2, and so on.
            float[] depths = topo.CellCenterPoints.Select((p, i) => -1f - i).ToArray();
            grid.CreateM21Bathymetry(bathymetry, depths);
            // The file is read into a fresh container, so the printed values can only have come
            // from the file.
            IGridDefinition read = new FloodingDataContainer().GridContainer.GridDefinition;
            read.ReadingDfs2File(bathymetry);
            Console.WriteLine("Read back: origin ({0}, {1}), rotation {2}, {3} x {4} points, land value {5}", read.Easting, read.Northing, read.ProjNYCRotation, read.XPoints, read.YPoints, read.LandValue);

            // An M21 boundary, renamed, and the rename undone.
            IM21Boundary boundary = setup.M21Container.Boundaries.AddNew();
            // The name is kept so the output can show it before the rename and after the undo.
            string name = boundary.Name;
            boundary.Name = "Upstream";
            Console.WriteLine("M21 boundary renamed from {0} to {1}", name, boundary.Name);
            setup.UndoManager.Undo();
            Console.WriteLine("After undo: {0}", boundary.Name);

            // An FM boundary beside the default closed one.
            IM21FMBoundary fmBoundary = setup.M21FMContainer.Boundaries.AddNew();
            Console.WriteLine("FM boundaries: {0}", string.Join(", ", setup.M21FMContainer.Boundaries.Values.Select(b => b.Name + " (code " + b.BndCode + ")")));

            // A mesh definition of two arcs, saved with the mesh options to a PFS file.
            IMdfContainer mesh = setup.MdfContainer;
            mesh.MeshDefinition.Arcs.AddArc("coast", new LineString(new ICoordinate[] { new Coordinate(0, 0), new Coordinate(50, 10), new Coordinate(100, 0) }), 1);
            // The Polygon closes its ring, so these three corners become four coordinates ending
            // again at (40, 40).
            mesh.MeshDefinition.Arcs.AddArc("island", new Polygon(new ICoordinate[] { new Coordinate(40, 40), new Coordinate(60, 40), new Coordinate(50, 60) }));
            string mdf = Path.Combine(folder, "mesh.mdf");
            // The handle stays open while each part saves into it, and it is closed only after the
            // write.
            IntPtr file = PFSDllWrapper.pfsFileNew();
            mesh.MeshDefinition.ArcPoints.Save(file);
            mesh.MeshDefinition.TriangulationParems.Save(file);
            mesh.InterpolationOptionDef.Save(file);
            mesh.PrioritizedDataOption.Save(file);
            mesh.TriangleSmoothingOption.Save(file);
            mesh.TriangleAreaRefinmentOption.Save(file);
            mesh.MeshEditingOption.Save(file);
            PFSDllWrapper.pfsFileWrite(file, mdf);
            PFSDllWrapper.pfsFileClose(file);
            Console.WriteLine("Mesh definition: {0} arcs, {1} points; arcs as text \"{2}\"; saved to {3} ({4} lines)", mesh.MeshDefinition.Arcs.Count, mesh.MeshDefinition.ArcPoints.Count, mesh.MeshDefinition.Arcs, mdf, File.ReadAllLines(mdf).Length);

            // Validation: the FM boundary needs a file once it is time varying.
            Console.WriteLine("Setup valid: {0}", setup.ValidateData());
            // A file is needed for every format above Constant, and this boundary has none, so the
            // next validation reports it.
            fmBoundary.Format2 = FormatType.TimeSeries;
            // ValidationErrors maps each item id to its errors by property, and SelectMany
            // flattens them into one list of messages.
            Console.WriteLine("Setup valid with a time-varying FM boundary and no file: {0} ({1})", setup.ValidateData(), string.Join(", ", setup.M21FMContainer.Boundaries.ValidationErrors.Values.SelectMany(e => e.Values)));
        }
    }
}
