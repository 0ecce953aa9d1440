/*
 * Exercises the boundary list, result specifications and a small quadrangle mesh of the M21FM
 * container. Boundary codes are tied to mesh nodes in both directions. UpdateBndLocations reads
 * node attributes along the mesh's outer ring into boundary locations. SetBoundaryCodeToMesh
 * writes boundary codes back onto those nodes, with code 1 belonging to the closed boundary every
 * list starts with.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Flooding.DataModule.Mesh.MeshData;
using LANNOLOR.Flooding.Interface.DataModule;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class M21FMTests
    {
        /// <summary>
        /// Builds a 3 by 2 quadrangle mesh with cell size 10 from six values and calls
        /// UpdateInternals before handing it out; its outer ring is expected to hold 10 nodes.
        /// </summary>
        private static MeshTopoData RectangleMesh()
        {
            var mesh = new MeshTopoData();
            mesh.CreateQuadrangleMeshFromDfs2(0, 0, 3, 2, 10, 10, 0, -1e-30f, new float[] { 1, 2, 3, 4, 5, 6 });
            mesh.UpdateInternals(true);
            return mesh;
        }

        [Fact]
        public void DefaultClosedBoundaryStaysAndCodesSkipThoseInUse()
        {
            var container = new FloodingDataContainer();
            IM21FMBoundaryList boundaries = container.M21FMContainer.Boundaries;
            // A new container holds exactly one boundary, the closed one with code 1.
            IM21FMBoundary closed = boundaries.Values.Single();
            Assert.Equal(1, closed.BndCode);
            Assert.Equal(Boundary2DType.HorizontalClosedBoundary, closed.BndType);

            IM21FMBoundary first = boundaries.AddNew();
            // Taking the next code explicitly makes the following AddNew skip it, so the third
            // boundary lands two codes after the first.
            boundaries.AddNew(first.BndCode + 1);
            IM21FMBoundary third = boundaries.AddNew();
            Assert.True(first.BndCode >= 2);
            Assert.Equal(first.BndCode + 2, third.BndCode);
            Assert.NotEqual(first.Name, third.Name);

            // The default closed boundary cannot be removed, and Clear keeps it while dropping the
            // rest.
            Assert.False(boundaries.RemoveBoundary(closed.Id));
            Assert.True(boundaries.RemoveBoundary(first.Id));
            container.UndoManager.Undo();
            // Undo brings back the same instance, not a copy.
            Assert.Same(first, boundaries[first.Id]);
            boundaries.Clear();
            Assert.Same(closed, boundaries.Values.Single());

            boundaries.SetDefaultLandType((FMClosedType)1);
            Assert.Equal((FMClosedType)1, boundaries.GetDefaultLandType());
        }

        [Fact]
        public void BoundaryIsAddedWithLocationAndValidatedByType()
        {
            IM21FMBoundaryList boundaries = new FloodingDataContainer().M21FMContainer.Boundaries;
            var notices = new List<FloodingDataChangedEventArgs>();
            boundaries.BoundaryDataChanged += (sender, e) => notices.Add(e);
            var location = new IMeshNode[] { new MeshNode(0, 0), new MeshNode(10, 0) };

            // The given node array is stored as is, so the boundary and the caller share one
            // array.
            IM21FMBoundary boundary = boundaries.AddNew(null, location);
            Assert.Same(location, boundary.Location);
            Assert.Equal(FloodingDataChangedAction.Add, notices.Single().Action);

            // With the default type, a time-series Format2 without a file path fails; switching to
            // Interval makes validation pass.
            boundary.Format2 = FormatType.TimeSeries;
            Assert.False(boundaries.ValidateData());
            Assert.Equal("FilePath", boundaries.ValidationErrors[boundary.Id].Keys.Single());
            boundary.BndType = Boundary2DType.Interval;
            Assert.True(boundaries.ValidateData());
            // Source errors carry an HDSource_ prefix, which keeps them apart from the boundary's
            // own FilePath key.
            boundary.HDSource.Format = FormatType.TimeSeries;
            Assert.False(boundaries.ValidateData());
            Assert.Equal("HDSource_FilePath", boundaries.ValidationErrors[boundary.Id].Keys.Single());

            // A nested setting edit arrives as SubItemChanged, with the setting object and then
            // its property named in two levels of inner args.
            boundary.SoftStart.TimeInterval = 3600;
            Assert.Equal(FloodingDataChangedAction.SubItemChanged, notices.Last().Action);
            Assert.Equal("SoftStart", notices.Last().InnerArgs.PropertyName);
            Assert.Equal("TimeInterval", notices.Last().InnerArgs.InnerArgs.PropertyName);
        }

        [Fact]
        public void LocationsComeFromThePeripheryAndCodesGoToTheMesh()
        {
            IM21FMBoundaryList boundaries = new FloodingDataContainer().M21FMContainer.Boundaries;
            MeshTopoData mesh = RectangleMesh();
            List<IMeshNode> ring = mesh.MeshDomainPeripheryNodes.Single();
            Assert.Equal(10, ring.Count);
            IM21FMBoundary wrapping = boundaries.AddNew();
            IM21FMBoundary inner = boundaries.AddNew();
            // Nodes 9, 0 and 1 form one run that wraps past the ring's start; UpdateBndLocations
            // is expected to join them in ring order starting at 9.
            foreach (int i in new[] { 0, 1, 9 })
            {
                ring[i].Attribute = wrapping.BndCode;
            }
            ring[4].Attribute = inner.BndCode;
            ring[5].Attribute = inner.BndCode;

            boundaries.UpdateBndLocations(mesh);
            Assert.Equal(new[] { ring[9], ring[0], ring[1] }, wrapping.Location);
            Assert.Equal(new[] { ring[4], ring[5] }, inner.Location);

            inner.Location = new[] { ring[6] };
            // Nodes no location covers any more fall back to code 1. Nodes 4 and 5 lose the inner
            // code, and only node 6 keeps it.
            boundaries.SetBoundaryCodeToMesh(mesh);
            int w = wrapping.BndCode;
            Assert.Equal(new[] { w, w, 1, 1, 1, 1, inner.BndCode, 1, 1, w }, ring.Select(n => n.Attribute));

            IM21FMBoundary island = boundaries.AddNew();
            // A boundary covering the whole ring has no start or end, and its location is expected
            // to be the ring in its own order.
            ring.ForEach(n => n.Attribute = island.BndCode);
            boundaries.UpdateBndLocations(mesh);
            Assert.Equal(ring, island.Location);
        }

        [Fact]
        public void ResultSpecsHaveNamesLocationsAndPeriodValidation()
        {
            IM21FMResultSpec results = new FloodingDataContainer().M21FMContainer.ResultSpec;
            IResult2DFMMap map = results.Result2DMapList.AddNew();
            IResult2DFMTimeSeries series = results.Result2DTimeSeriesList.AddNew();
            IResult2DFMDischarge discharge = results.Result2DDischargeList.AddNew();

            // Each result kind gets its own name prefix; a discharge starts with two locations,
            // while a map starts with none.
            Assert.StartsWith("FMMap_", map.Name);
            Assert.StartsWith("FMTS_", series.Name);
            Assert.StartsWith("Discharge_", discharge.Name);
            Assert.Equal(0, map.LocationList.Count);
            Assert.Equal(2, discharge.LocationList.Count);

            map.FilePath = "map.dfsu";
            // An end before the start fails for a map until Period mode is chosen. A time series
            // still fails in Period mode and passes in Custom mode, yet still lists StartTime.
            map.StartTime = map.EndTime.AddDays(1);
            Assert.False(map.ValidateData());
            map.Period = PeriodType.Period;
            Assert.True(map.ValidateData());

            discharge.FilePath = "q.dfs0";
            discharge.StartTime = discharge.EndTime.AddDays(1);
            discharge.Period = PeriodType.Period;
            Assert.True(discharge.ValidateData());

            series.FilePath = "ts.dfs0";
            series.Frequency = 1;
            series.StartTime = series.EndTime.AddDays(1);
            series.Period = PeriodType.Period;
            Assert.False(series.ValidateData());
            series.Period = PeriodType.Custom;
            Assert.True(series.ValidateData());
            Assert.Equal("StartTime", series.ValidationErrors[series.Id].Keys.Single());
        }
    }
}
