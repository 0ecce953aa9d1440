/*
 * Exercises the mesh definition. Arcs built from line strings and polygons share end nodes through
 * the ArcPoints collection. Polygon identifiers and triangulation settings are edited with undo.
 * All of these are saved and loaded through strings or PFS handles. ArcPoints counts every end
 * node and vertex once, so adding, updating or removing an arc changes it only by the points that
 * arc alone uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeoAPI.Geometries;
using GisSharpBlog.NetTopologySuite.Geometries;
using LANNOLOR.Flooding.DataModule.Mesh.MeshDefinitionData;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using Xunit;
using UMan = LANNOLOR.UndoRedoManager.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class MeshDefinitionTests
    {
        /// <summary>
        /// Turns a flat list of x,y pairs into a line string; an odd trailing value is dropped by
        /// the integer halving.
        /// </summary>
        internal static ILineString Line(params double[] xy)
        {
            return new LineString(Enumerable.Range(0, xy.Length / 2).Select(i => (ICoordinate)new Coordinate(xy[2 * i], xy[2 * i + 1])).ToArray());
        }

        /// <summary>
        /// Builds a bent line with attribute 2 ending at 10,0 and a closed ring starting there, so
        /// the two arcs share that node and the definition holds 5 points.
        /// </summary>
        internal static IMeshDefinition TwoArcs()
        {
            IMeshDefinition definition = new FloodingDataContainer().MdfContainer.MeshDefinition;
            definition.Arcs.AddArc("line", Line(0, 0, 5, 1, 10, 0), 2);
            definition.Arcs.AddArc("ring", new Polygon(new ICoordinate[] { new Coordinate(10, 0), new Coordinate(20, 0), new Coordinate(20, 10) }));
            return definition;
        }

        [Fact]
        public void ArcsAreAddedUpdatedAndRemovedWithUndoAndNotices()
        {
            IMeshDefinition definition = TwoArcs();
            var actions = new List<FloodingDataChangedAction>();
            definition.MeshDefinitionChanged += (sender, e) => actions.Add(e.Action);
            IArc ring = definition.Arcs["ring"];
            // A polygon arc starts and ends on one node, and that node is the line's end node.
            Assert.Same(ring.First, ring.Last);
            Assert.Same(definition.Arcs["line"].Last, ring.First);
            // The points are 0,0, 5,1, the shared 10,0, and the ring's 20,0 and 20,10.
            Assert.Equal(5, definition.ArcPoints.Count);

            // Straightening the line drops its middle vertex, leaving 4 points, and keeps its
            // attribute.
            definition.Arcs.UpdateArc("line", Line(0, 0, 10, 0));
            Assert.Equal(4, definition.ArcPoints.Count);
            Assert.Equal(2, definition.Arcs["line"].Attribute);
            UMan.Instance().Undo();
            Assert.Single(definition.Arcs["line"].Verticies);
            Assert.Equal(5, definition.ArcPoints.Count);

            // Removing the ring drops its two vertices but keeps 10,0, which the line still uses,
            // so 3 points remain.
            Assert.True(definition.Arcs.RemoveArc("ring"));
            Assert.Equal(3, definition.ArcPoints.Count);
            UMan.Instance().Undo();
            Assert.Same(ring, definition.Arcs["ring"]);
            UMan.Instance().Redo();
            Assert.False(definition.Arcs.ContainsKey("ring"));

            // Only the update and the removal are seen: the handler is attached after the arcs
            // were added, and undo and redo raise no notice here.
            Assert.Equal(new[] { FloodingDataChangedAction.MeshArcUpdated, FloodingDataChangedAction.MeshArcRemoved }, actions);
        }

        [Fact]
        public void ArcsSavedAsStringsLoadIntoAFreshDefinition()
        {
            IMeshDefinition saved = TwoArcs();
            string points = saved.ArcPoints.ToString();
            string arcs = saved.Arcs.ToString();
            IMeshDefinition loaded = new FloodingDataContainer().MdfContainer.MeshDefinition;

            loaded.ArcPoints.FromString(points);
            loaded.Arcs.FromString(arcs);

            Assert.Equal(points, loaded.ArcPoints.ToString());
            Assert.Equal(arcs, loaded.Arcs.ToString());
            // The line is picked by its attribute rather than by name; its first, middle and last
            // x values show that the vertex order survived.
            IArc line = loaded.Arcs.Values.Single(arc => arc.Attribute == 2);
            Assert.Equal(new[] { 0.0, 5.0, 10.0 }, new[] { line.First.X, line.Verticies[0].X, line.Last.X });
            // Removing the line leaves the ring's node and two vertices. The new spur starts at
            // 10,0, reuses that node and adds only its far end, so the count goes to 4.
            Assert.True(loaded.Arcs.RemoveArc(line.Id));
            Assert.Equal(3, loaded.ArcPoints.Count);
            loaded.Arcs.AddArc("spur", Line(10, 0, 10, -5));
            Assert.Equal(4, loaded.ArcPoints.Count);
            Assert.Same(loaded.Arcs.Values.First().First, loaded.Arcs["spur"].First);
        }

        [Fact]
        public void ArcPointsAreSavedAndLoadedThroughPfs()
        {
            IMeshDefinition saved = TwoArcs();
            // A lone point with attribute 7 makes 6 points in all.
            saved.ArcPoints.AddPoint("p", new Point(-3, 4), 7);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfs");
            IntPtr file = PFSDllWrapper.pfsFileNew();
            saved.ArcPoints.Save(file);
            PFSDllWrapper.pfsFileWrite(file, path);

            IMeshDefinition loaded = new FloodingDataContainer().MdfContainer.MeshDefinition;
            var map = new Dictionary<int, ArcPoint>();
            // Load fills the map with the loaded points in saved order, so key 1 is the line's
            // middle vertex and key 5 is the added point.
            loaded.ArcPoints.Load(PFSDllWrapper.pfsFileRead(path), map);

            Assert.Equal(6, loaded.ArcPoints.Count);
            Assert.Equal(7, map[5].A);
            Assert.True(map[5].IsNode);
            Assert.False(map[1].IsNode);
            Assert.Equal(new[] { 5.0, 1.0 }, new[] { map[1].X, map[1].Y });
            File.Delete(path);
        }

        [Fact]
        public void PolygonIdentifiersAreAddedRemovedAndClearedWithUndo()
        {
            IMeshDefinition definition = new FloodingDataContainer().MdfContainer.MeshDefinition;
            IPolygonIdentifierList identifiers = definition.PolygonIdentifiers;
            var notices = new List<FloodingDataChangedEventArgs>();
            definition.MeshDefinitionChanged += (sender, e) => notices.Add(e);

            IPolygonIdentifier first = identifiers.AddIdentifier("a", new Point(1, 2));
            identifiers.AddIdentifier("b", new Point(3, 4));
            // The key passed to AddIdentifier differs from the display name, which is assigned in
            // sequence.
            Assert.Equal("Polygon_1", identifiers["b"].Name);
            // An edit to one identifier's setting reaches the definition as ChildItemChanged
            // naming the property.
            first.LocalMaximumArea = 50;
            Assert.Equal(FloodingDataChangedAction.ChildItemChanged, notices.Last().Action);
            Assert.Equal("LocalMaximumArea", notices.Last().InnerArgs.PropertyName);

            identifiers.RemoveIdentifier("a");
            UMan.Instance().Undo();
            Assert.Same(first, identifiers["a"]);

            // ClearAll is one undo step: Undo brings both identifiers back, and Redo empties the
            // list again.
            identifiers.ClearAll();
            Assert.Empty(identifiers);
            UMan.Instance().Undo();
            Assert.Equal(2, identifiers.Count);
            UMan.Instance().Redo();
            Assert.Empty(identifiers);
        }

        [Fact]
        public void TriangulationSettingsAreEditedSavedAndLoaded()
        {
            IMeshDefinition definition = new FloodingDataContainer().MdfContainer.MeshDefinition;
            FloodingDataChangedEventArgs notice = null;
            definition.MeshDefinitionChanged += (sender, e) => notice = e;
            ITriangulationParams settings = definition.TriangulationParems;

            settings.MaximumElemArea = 250;
            settings.MinimumAngle = 30;
            settings.MaxNumNodes = 500;
            Assert.Equal("MaxNumNodes", notice.PropertyName);
            // Undo takes back only the last setting, returning MaxNumNodes to its starting 10000,
            // while area and angle keep their new values.
            UMan.Instance().Undo();
            Assert.Equal(10000, settings.MaxNumNodes);
            settings.CommandLine = "pq30";

            // Save and Load work on the same in-memory handle, so nothing is written to disk.
            IntPtr file = PFSDllWrapper.pfsFileNew();
            settings.Save(file);
            ITriangulationParams loaded = new FloodingDataContainer().MdfContainer.MeshDefinition.TriangulationParems;
            loaded.Load(file);

            Assert.Equal(new[] { 250.0, 30.0, 10000.0 }, new[] { loaded.MaximumElemArea, loaded.MinimumAngle, loaded.MaxNumNodes });
            Assert.Equal("pq30", loaded.CommandLine);
        }
    }
}
