/*
 * Checks the mesh topology: looking nodes up by position, element areas, smoothing, finding the
 * boundary loops, building a quadrangle mesh from a grid, and export to a .mesh file and a PFS
 * section. Most cases start from Fan, a fan of four triangles, or from
 * CreateQuadrangleMeshFromDfs2, which turns a grid of n by m cells into (n+1)·(m+1) nodes and n·m
 * four-node elements. Edge segments mark nodes as lying on an arc, and smoothing must leave such
 * nodes where they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.PFS;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class MeshTopoDataTests
    {
        /// <summary>
        /// Four triangles round a node at (4, 6) inside the square (0, 0) - (10, 10).
        /// </summary>
        private static IMeshTopoData Fan()
        {
            IMeshTopoData mesh = new FloodingDataContainer().MdfContainer.MeshTopoData;
            IMeshNode[] corners = { mesh.AddNewNode(0, 0), mesh.AddNewNode(10, 0), mesh.AddNewNode(10, 10), mesh.AddNewNode(0, 10) };
            IMeshNode centre = mesh.AddNewNode(4, 6, 1.5);
            for (int i = 0; i < 4; i++)
            {
                IMeshElement element = mesh.AddNewElement(3);
                element.Nodes[0] = corners[i];
                // The modulo joins the last corner back to the first, which closes the ring of
                // four triangles.
                element.Nodes[1] = corners[(i + 1) % 4];
                element.Nodes[2] = centre;
            }
            return mesh;
        }

        [Fact]
        public void NodesAreFoundByPositionAndElementsHaveAreas()
        {
            IMeshTopoData mesh = Fan();

            Assert.Equal(1.5, mesh.GetMeshNodeByPos(4, 6).Z);
            Assert.Null(mesh.GetMeshNodeByPos(5, 5));
            // Each area is half the side, 10, times the centre's distance from that side: 6 from
            // the bottom and right sides gives 30, and 4 from the top and left sides gives 20.
            Assert.Equal(new[] { 20.0, 20.0, 30.0, 30.0 }, mesh.Elements.Keys.Select(e => e.GetArea()).OrderBy(a => a));
            // Adding a second node at a position that is already taken throws instead of adding a
            // duplicate.
            Assert.Throws<ArgumentException>(() => mesh.AddNewNode(0, 0));
        }

        [Fact]
        public void SmoothingMovesFreeNodesAndKeepsArcNodes()
        {
            IMeshTopoData mesh = Fan();
            var corners = new[] { mesh.GetMeshNodeByPos(0, 0), mesh.GetMeshNodeByPos(10, 0), mesh.GetMeshNodeByPos(10, 10), mesh.GetMeshNodeByPos(0, 10) };
            // These four segments run round the square, so they mark every corner as lying on an
            // arc and leave the centre as the only free node.
            mesh.SetEdgeSegments(Enumerable.Range(0, 4).Select(i => (IMeshSegment)new MeshSegment(corners[i], corners[(i + 1) % 4])).ToList());

            mesh.Smooth();

            IMeshNode centre = mesh.Nodes.Keys.Single(n => !n.IsOnArc);
            // The centre moves from (4, 6) to (5, 5), the mean of the four fixed corners:
            // (0+10+10+0)/4 = 5 on each axis.
            Assert.Equal(5, centre.X, 2);
            Assert.Equal(5, centre.Y, 2);
            Assert.Same(corners[2], mesh.GetMeshNodeByPos(10, 10));
            // The lookup by position finds the moved node at its new coordinates.
            Assert.Same(centre, mesh.GetMeshNodeByPos(centre.X, centre.Y));

            // Nodes that no triangle touches keep their place.
            IMeshTopoData quads = new FloodingDataContainer().MdfContainer.MeshTopoData;
            // A 2 by 2 grid of cells with size 10 gives 9 nodes in quadrangles only, so no
            // triangle touches any node.
            quads.CreateQuadrangleMeshFromDfs2(0, 0, 2, 2, 10, 10, 0, 0, new float[4]);
            quads.Smooth();
            Assert.NotNull(quads.GetMeshNodeByPos(10, 10));
        }

        [Fact]
        public void PeripheryHasOneLoopPerBoundaryAndMarksItsNodes()
        {
            IMeshTopoData mesh = new FloodingDataContainer().MdfContainer.MeshTopoData;
            // A 3 by 3 grid of cells with size 10 has 16 nodes; removing the middle cell leaves a
            // hole bounded by the four nodes from (10, 10) to (20, 20).
            mesh.CreateQuadrangleMeshFromDfs2(0, 0, 3, 3, 10, 10, 0, 0, new float[9]);
            IMeshElement middle = mesh.Elements.Keys.Single(e => e.Nodes.Contains(mesh.GetMeshNodeByPos(10, 10)) && e.Nodes.Contains(mesh.GetMeshNodeByPos(20, 20)));
            mesh.Elements.Remove(middle);

            mesh.UpdateInternals(true);

            // The outer loop runs through the 12 border nodes of the 4 by 4 node grid, and the
            // hole adds a second loop of 4.
            Assert.Equal(new[] { 4, 12 }, mesh.MeshDomainPeripheryNodes.Select(loop => loop.Count).OrderBy(n => n));
            Assert.Equal(1, mesh.GetMeshNodeByPos(10, 10).Attribute);
            // A 4 by 4 node grid has 12 horizontal and 12 vertical edges; every edge of the
            // removed cell is still shared with a neighbour, so all 24 remain.
            Assert.Equal(24, mesh.MeshElemFaces.Count);
        }

        [Fact]
        public void QuadrangleMeshCornersAverageToTheCellValues()
        {
            IMeshTopoData mesh = new FloodingDataContainer().MdfContainer.MeshTopoData;

            // The grid has origin (100, 200), 2 by 2 cells of size 10 and a rotation of 90, and
            // the four cell values are 1 to 4.
            mesh.CreateQuadrangleMeshFromDfs2(100, 200, 2, 2, 10, 10, 90, 0, new float[] { 1, 2, 3, 4 });

            Assert.Equal(9, mesh.Nodes.Count);
            Assert.Equal(4, mesh.Elements.Count);
            Assert.All(mesh.Elements.Keys, e => Assert.Equal(100, e.GetArea(), 6));
            // Every node other than the centre lies on the outer boundary, so it is the only one
            // with attribute 0.
            IMeshNode centre = mesh.Nodes.Keys.Single(n => n.Attribute == 0);
            // Its Z is the mean of the four cells that share it: (1+2+3+4)/4 = 2.5.
            Assert.Equal(2.5, centre.Z);
            Assert.Equal(110, centre.X, 6);
            // The rotation turns the grid so that the centre ends up at (110, 190) rather than at
            // (110, 210).
            Assert.Equal(190, centre.Y, 6);
            IMeshElement first = mesh.Elements.Keys.First();
            Assert.Equal(1, first.Nodes.Average(n => n.Z), 6);
        }

        [Fact]
        public void MeshIsExportedAsAMeshFileAndAPfsSection()
        {
            IMeshTopoData mesh = Fan();
            mesh.SetEdgeSegments(new List<IMeshSegment> { new MeshSegment(mesh.GetMeshNodeByPos(0, 0), mesh.GetMeshNodeByPos(10, 0)) });
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string meshPath = Path.Combine(folder, "fan.mesh");
            string pfsPath = Path.Combine(folder, "fan.pfs");

            mesh.ExportToMesh(meshPath, "NON-UTM");
            string[] lines = File.ReadAllLines(meshPath);
            Assert.Equal("100079 1000 5 NON-UTM", lines[0]);
            Assert.Equal("5 4 6 1.5 0", lines[5]);
            Assert.Equal("4 3 21", lines[6]);
            // Element rows use 1-based node numbers: the first triangle joins corners 1 and 2 with
            // the centre, node 5.
            Assert.Equal("1 1 2 5", lines[7]);
            IMeshTopoData quads = new FloodingDataContainer().MdfContainer.MeshTopoData;
            quads.CreateQuadrangleMeshFromDfs2(0, 0, 2, 2, 10, 10, 0, 0, new float[4]);
            quads.ExportToMesh(meshPath, "NON-UTM");
            lines = File.ReadAllLines(meshPath);
            Assert.Equal("4 4 25", lines[10]);
            Assert.Equal("1 1 2 5 4", lines[11]);

            IntPtr file = PFSDllWrapper.pfsFileNew();
            mesh.ToString(file);
            PFSDllWrapper.pfsFileWrite(file, pfsPath);
            IntPtr section = PFSDllWrapper.pfsSectionByNameNum(PFSDllWrapper.pfsFileRead(pfsPath), "MESH", 1);
            Assert.Equal(5, PFSDllWrapper.pfsGetKeywordParam(section, "Node_Count", 1, 1, 0));
            Assert.Equal(1, PFSDllWrapper.pfsGetKeywordParam(section, "Segment_Count", 1, 1, 0));
            Assert.StartsWith("3 0 0 1 4 0 -1 ", PFSDllWrapper.pfsGetKeywordParam(section, "Elements_1", 1, 1, ""));
            // The PFS section uses 0-based indices: the one segment, from (0, 0) to (10, 0),
            // refers to nodes 0 and 1.
            Assert.Equal("0 1 0", PFSDllWrapper.pfsGetKeywordParam(section, "Segments_1", 1, 1, ""));
            Directory.Delete(folder, true);
        }
    }
}
