/*
 * Runs a new FloodingDataContainer through its shared UndoManager, the Domain2DTypeChanged event,
 * the domain value strings looked up by id, and ValidateData, whose result depends on the content
 * of every model list.
 */
using System.Collections.Generic;
using LANNOLOR.Flooding.Interface.DataModule;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class FloodingDataContainerTests
    {
        [Fact]
        public void PartsAreReachedAndARenameIsUndone()
        {
            var container = new FloodingDataContainer();
            Assert.NotNull(container.GridContainer.GridDefinition);
            Assert.NotNull(container.MdfContainer.MeshDefinition);
            Assert.NotNull(container.M21FMContainer.ResultSpec.Result2DDischargeList);
            Assert.NotNull(container.CouplingsContainer.Couplings);

            IM21Boundary boundary = container.M21Container.Boundaries.AddNew();
            string oldName = boundary.Name;
            boundary.Name = "Inflow";
            // Undo reverts only the latest recorded change, here the rename, so the boundary gets
            // back the name that AddNew gave it.
            container.UndoManager.Undo();

            Assert.Equal(oldName, boundary.Name);
        }

        [Fact]
        public void Domain2DTypeChangeIsUndoableAndRaisesOneEvent()
        {
            var container = new FloodingDataContainer();
            var events = new List<FloodingDataChangedEventArgs>();
            container.Domain2DTypeChanged += (sender, e) => events.Add(e);

            container.Domain2DType = 2;
            // Setting the same value a second time must raise no event and record no change, which
            // Single checks.
            container.Domain2DType = 2;
            Assert.Single(events);
            Assert.Equal("Domain2DType", events[0].PropertyName);

            container.UndoManager.Undo();
            // The test relies on the type being 1 before the first set, so Undo goes back to 1 and
            // Redo reapplies 2.
            Assert.Equal(1, container.Domain2DType);
            container.UndoManager.Redo();
            Assert.Equal(2, container.Domain2DType);
        }

        [Fact]
        public void DomainValueStringsAreFoundByDomainId()
        {
            var container = new FloodingDataContainer();

            Assert.Equal(new[] { "Table", "Formula" }, container.GetDomainValueStrings("IM2DHDQHCurve.QHType").Values);
            // The strings can be indexed by the integer value of a FormatType member.
            Assert.Equal("Time varying", container.GetDomainValueStrings("IM21Boundary.Format2")[(int)FormatType.TimeSeries]);
            // An id with no known domain gives null rather than an empty set.
            Assert.Null(container.GetDomainValueStrings("IM21Boundary.Unknown"));
        }

        [Fact]
        public void ValidateDataIsTrueExactlyWhenNoModelListHasAnError()
        {
            var container = new FloodingDataContainer();
            Assert.True(container.ValidateData());

            IM21Boundary boundary = container.M21Container.Boundaries.AddNew();
            IResult2DFMMap fmMap = container.M21FMContainer.ResultSpec.Result2DMapList.AddNew();
            fmMap.FilePath = "map.dfsu";
            // A boundary with its default format and a map result that has a file path both count
            // as valid.
            Assert.True(container.ValidateData());

            boundary.Format2 = FormatType.TimeSeries;
            // Switching the boundary to a time series without a file path makes the data invalid
            // until FilePath is set.
            Assert.False(container.ValidateData());
            boundary.FilePath = "level.dfs0";
            Assert.True(container.ValidateData());

            container.M21Container.ResultSpec.Result2DTimeSeriesList.AddNew();
            // A newly added 2D time series result with nothing set makes the whole container
            // invalid again.
            Assert.False(container.ValidateData());
        }
    }
}
