/*
 * Exercises the M21 boundary list, its sources and QH curves, the result specifications and the
 * time-series item list. Boundaries report changes through the list's BoundaryDataChanged event,
 * with nested inner args naming the boundary, the sub-object and the property. Edits go to the
 * container's undo manager. Validation stores its findings by item id and property name, even
 * where ValidateData still returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Flooding.DataModule.M21;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class M21Tests
    {
        [Fact]
        public void BoundaryGetsHostEndsAndIsAddedRenamedAndRemovedWithUndo()
        {
            var container = new FloodingDataContainer();
            IM21BoundaryList boundaries = container.M21Container.Boundaries;
            var notices = new List<FloodingDataChangedEventArgs>();
            boundaries.BoundaryDataChanged += (sender, e) => notices.Add(e);
            // The list asks subscribers for a default location when a boundary is added, and the
            // values set here end up on the new boundary.
            boundaries.BoundaryDefaultLocation += (sender, e) =>
            {
                e.FromX = 1;
                e.ToY = 9;
            };

            IM21Boundary boundary = boundaries.AddNew();
            Assert.Equal(new[] { 1.0, 9.0 }, new[] { boundary.FromX, boundary.ToY });
            boundary.Name = "North";
            // After the rename the name is taken, so IsUniqueName reports false.
            Assert.Same(boundary, boundaries.FindBounaryByName("North"));
            Assert.False(boundaries.IsUniqueName("North"));

            Assert.True(boundaries.RemoveBoundary(boundary.Id));
            // Three Undo steps take back the removal, the rename and the add, in that order. The
            // object keeps FromX after it leaves the list, and Redo adds the same object back.
            container.UndoManager.Undo();
            Assert.True(boundaries.ContainsKey(boundary.Id));
            container.UndoManager.Undo();
            container.UndoManager.Undo();
            Assert.False(boundaries.ContainsKey(boundary.Id));
            Assert.Equal(1.0, boundary.FromX);
            container.UndoManager.Redo();
            Assert.True(boundaries.ContainsKey(boundary.Id));

            // Exactly three notices are expected, so the undo and redo steps above raise none on
            // this event.
            Assert.Equal(new[] { FloodingDataChangedAction.Add, FloodingDataChangedAction.InstanceMemberSet, FloodingDataChangedAction.Remove }, notices.Select(e => e.Action));
            // For member edits, the outer PropertyName holds the boundary id and the inner args
            // name the property.
            Assert.Equal(boundary.Id, notices[1].PropertyName);
            Assert.Equal("Name", notices[1].InnerArgs.PropertyName);
        }

        [Fact]
        public void BoundaryValidationFollowsItsType()
        {
            IM21BoundaryList boundaries = new FloodingDataContainer().M21Container.Boundaries;
            IM21Boundary boundary = boundaries.AddNew();

            // With the default type, the time-series Format3 makes validation fail; under Type3
            // ValidateData passes but still lists FilePath.
            boundary.Format3 = FormatType.TimeSeries;
            Assert.False(boundary.ValidateData());
            boundary.BndType = Boundary2DType.Type3;
            Assert.True(boundary.ValidateData());
            Assert.Equal("FilePath", boundary.ValidationErrors[boundary.Id].Keys.Single());

            // AdvancedSource fails until the source uses the Space format. After that the boundary
            // passes while listing HDSource_FilePath, and the list as a whole still fails.
            boundary.BndType = Boundary2DType.AdvancedSource;
            Assert.False(boundary.ValidateData());
            boundary.HDSource.Format = FormatType.Space;
            Assert.True(boundary.ValidateData());
            Assert.Equal("HDSource_FilePath", boundaries.ValidationErrors[boundary.Id].Keys.Single());
            Assert.False(boundaries.ValidateData());
        }

        [Fact]
        public void BoundaryListSendsOneNoticeAtTransactionEnd()
        {
            var container = new FloodingDataContainer();
            IM21BoundaryList boundaries = container.M21Container.Boundaries;
            var notices = new List<FloodingDataChangedEventArgs>();
            boundaries.BoundaryDataChanged += (sender, e) => notices.Add(e);

            // Inside the transaction the two adds raise no notices of their own; the commit and
            // the undo each deliver one TransactionEnd notice, the first carrying the pushed name.
            container.UndoManager.StartTransaction();
            boundaries.AddNew();
            boundaries.AddNew();
            boundaries.PushTransactionEndNotification("Add two");
            container.UndoManager.CommitTransaction();
            container.UndoManager.Undo();

            Assert.Empty(boundaries);
            Assert.Equal(2, notices.Count);
            Assert.All(notices, e => Assert.Equal(FloodingDataChangedAction.TransactionEnd, e.Action));
            Assert.Equal("Add two", notices[0].PropertyName);
        }

        [Fact]
        public void SourceEditsReachTheBoundaryListListener()
        {
            IM21BoundaryList boundaries = new FloodingDataContainer().M21Container.Boundaries;
            IM21Boundary boundary = boundaries.AddNew();
            FloodingDataChangedEventArgs notice = null;
            boundaries.BoundaryDataChanged += (sender, e) => notice = e;

            // A source edit bubbles up through two levels: the boundary id, then HDSource, then
            // DischargeConstValue.
            boundary.HDSource.DischargeConstValue = 2.5;

            Assert.Equal(boundary.Id, notice.PropertyName);
            Assert.Equal("HDSource", notice.InnerArgs.PropertyName);
            Assert.Equal("DischargeConstValue", notice.InnerArgs.InnerArgs.PropertyName);
        }

        /// <summary>
        /// A formula curve with reference 2 comes back with the reference added to each Q, 0.4+2 =
        /// 2.4 and 1.6+2 = 3.6. A table curve with reference 0 gives Q back unchanged, and either
        /// way the import is a table.
        /// </summary>
        [Theory]
        [InlineData(QHRelationType.Table, 0, new[] { 0.4, 1.6 })]
        [InlineData(QHRelationType.Formula, 2, new[] { 2.4, 3.6 })]
        public void QHCurveIsExportedAndImported(QHRelationType type, double reference, double[] importedQ)
        {
            IM21BoundaryList boundaries = new FloodingDataContainer().M21Container.Boundaries;
            IM2DHDQHCurve curve = boundaries.AddNew().QHRelation;
            curve.QHType = type;
            curve.ReferenceValue = reference;
            foreach (var point in new[] { new[] { 1.0, 0.4 }, new[] { 2.0, 1.6 } })
            {
                IQHValue value = curve.QHList.AddNew();
                value.H = point[0];
                value.Q = point[1];
            }
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dfs0");

            curve.CreateQHCurveDfs0(path);
            IM2DHDQHCurve imported = boundaries.AddNew().QHRelation;
            imported.CreateQHCurveTable(path);

            Assert.Equal(QHRelationType.Table, imported.QHType);
            Assert.Equal(new[] { 1.0, 2.0 }, imported.QHList.Select(v => v.H));
            // Rounding to 5 places absorbs the small differences the file round trip can bring.
            Assert.Equal(importedQ, imported.QHList.Select(v => Math.Round(v.Q, 5)));
            File.Delete(path);
        }

        [Fact]
        public void QHCurveLoadThatThrowsTurnsUndoRecordingBackOn()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dfs0");
            var factory = new DfsFactory();
            // Builds a file with one Q item and one time step holding no values, so reading it as
            // a curve throws.
            DfsBuilder builder = DfsBuilder.Create("QH", "Test", 1);
            builder.SetTemporalAxis(factory.CreateTemporalNonEqTimeAxis(eumUnit.eumUsec));
            DfsDynamicItemBuilder item = builder.CreateDynamicItemBuilder();
            item.Set("Q", eumQuantity.Create(eumItem.eumIWaterLevel, eumUnit.eumUmeter), DfsSimpleType.Float);
            builder.AddDynamicItem(item.GetDynamicItemInfo());
            builder.CreateFile(path);
            IDfsFile file = builder.GetFile();
            file.WriteItemTimeStepNext(1, new float[0]);
            file.Close();
            IM2DHDQHCurve curve = new FloodingDataContainer().M21Container.Boundaries.AddNew().QHRelation;

            Assert.Throws<IndexOutOfRangeException>(() => curve.CreateQHCurveTable(path));
            // Recording must be on again after the throw, so a failed load cannot leave later
            // edits unrecorded.
            Assert.False(LANNOLOR.UndoRedoManager.UndoRedoManager.Instance().IsDisableUndoRecord);
            File.Delete(path);
        }

        [Fact]
        public void ResultMapsAndTimeSeriesHaveDefaultsAndValidation()
        {
            IM21ResultSpec results = new FloodingDataContainer().M21Container.ResultSpec;
            IResult2DMap map = results.Result2DMapList.AddNew();
            IResult2DTimeSeries series = results.Result2DTimeSeriesList.AddNew();

            Assert.StartsWith("Map_", map.Name);
            Assert.StartsWith("TS_", series.Name);
            // A new map starts with two locations named by index, and a new time series starts
            // with none.
            Assert.Equal(new[] { "Location_0", "Location_1" }, map.LocationList.Select(l => l.Name));
            Assert.Equal(0, series.LocationList.Count);
            map.ItemTypes.Add(3);
            Assert.Equal(new[] { 3 }, map.ItemTypes);

            // A map with no file path passes. Once a path is set it fails, a reversed period still
            // fails, and SpecifiedTime mode passes while still listing StartTime.
            Assert.True(map.ValidateData());
            map.FilePath = "map.dfs2";
            Assert.False(map.ValidateData());
            map.StartTime = map.EndTime.AddHours(1);
            Assert.False(map.ValidateData());
            map.Period = PeriodType.SpecifiedTime;
            Assert.True(map.ValidateData());
            Assert.Equal("StartTime", map.ValidationErrors[map.Id].Keys.Single());

            series.FilePath = "ts.dfs0";
            // A zero frequency is listed for this time series but does not make ValidateData
            // return false.
            series.Frequency = 0;
            Assert.True(series.ValidateData());
            Assert.Equal("Frequency", series.ValidationErrors[series.Id].Keys.Single());
        }

        [Fact]
        public void TimeSeriesItemEditsAreReportedAndUndone()
        {
            var items = new TSItemDataList(null, null);
            var notices = new List<FloodingDataChangedEventArgs>();
            items.ListDataChanged += (sender, e) => notices.Add(e);
            ITSItemData item = items.AddNew();

            item.Name = "Level";
            item.ItemType = eumItem.eumIWaterLevel;
            item.NoDecimal = 3;
            // One Undo takes back only the last edit, NoDecimal; Name and ItemType keep their new
            // values.
            LANNOLOR.UndoRedoManager.UndoRedoManager.Instance().Undo();

            Assert.Equal(0, item.NoDecimal);
            Assert.Equal(eumItem.eumIWaterLevel, item.ItemType);
            // The first notice is the Add. The next three name the edited property in their inner
            // args and carry the item id as the outer PropertyName.
            Assert.Equal(new[] { "Name", "ItemType", "NoDecimal" }, notices.Skip(1).Select(e => e.InnerArgs.PropertyName));

            ITSItemData second = items.AddNew();
            Assert.Equal(1, items.GetIndexOf(second.Id));
            Assert.Equal(item.Id, notices[1].PropertyName);
        }
    }
}
