/*
 * Checks that the generic list types record edits with the shared undo manager, raise list-change
 * notices, and collect validation errors per item. The lists are built with null arguments and
 * work through the process-wide undo manager instance. Each Undo or Redo takes back whatever edit
 * was recorded last across all lists.
 */
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Flooding.DataModule.M21;
using LANNOLOR.Flooding.Interface.DataModule;
using Xunit;
using UMan = LANNOLOR.UndoRedoManager.UndoRedoManager;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class ListTests
    {
        [Fact]
        public void SimpleListEditsAreUndone()
        {
            var list = new Location2DList(null, null);
            var actions = new List<FloodingDataChangedAction>();
            list.ListDataChanged += (sender, e) => actions.Add(e.Action);
            ILocation2D a = list.AddNew();
            ILocation2D b = list.AddNew();
            ILocation2D c = list.AddNew();

            // The throwaway list's AddNew is recorded in the same undo manager, so the Undo below
            // takes back that add and leaves a, b and c untouched.
            Assert.False(list.Remove(new Location2DList(null, null).AddNew()));
            UMan.Instance().Undo();
            Assert.Equal(new[] { a, b, c }, list.ToList());

            list.Remove(b.Id);
            // Undoing a removal puts the item back at the end, not at its old index, so b now
            // follows c.
            UMan.Instance().Undo();
            Assert.Equal(new[] { a, c, b }, list.ToList());

            // MoveUp on index 2 lifts b above c, and MoveDown on index 0 drops a below b; one Undo
            // takes back only the MoveDown.
            list.MoveUp(2);
            list.MoveDown(0);
            Assert.Equal(new[] { b, a, c }, list.ToList());
            UMan.Instance().Undo();
            Assert.Equal(new[] { a, b, c }, list.ToList());
            UMan.Instance().Redo();

            list.Assign(new List<ILocation2D> { c });
            UMan.Instance().Undo();
            Assert.Equal(new[] { b, a, c }, list.ToList());

            list.Clear();
            Assert.Equal(0, list.Count);
            UMan.Instance().Undo();
            Assert.Equal(new[] { b, a, c }, list.ToList());
            UMan.Instance().Redo();
            Assert.Equal(0, list.Count);

            // Restoring a onto the empty list is itself recorded, so its Undo empties the list
            // again.
            list.Restore(new List<ILocation2D> { a });
            UMan.Instance().Undo();
            Assert.Equal(0, list.Count);

            // This pins the exact count and order of notices, so any extra notice from the undo
            // and redo steps above would fail it.
            Assert.Equal(new[] { FloodingDataChangedAction.Add, FloodingDataChangedAction.Add, FloodingDataChangedAction.Add, FloodingDataChangedAction.Remove, FloodingDataChangedAction.Remove, FloodingDataChangedAction.MoveUp, FloodingDataChangedAction.MoveDown, FloodingDataChangedAction.ModificationOfEntireInstance, FloodingDataChangedAction.ModificationOfEntireInstance, FloodingDataChangedAction.ModificationOfEntireInstance }, actions);
        }

        [Fact]
        public void AddIsUndoneAndRedone()
        {
            var list = new Location2DList(null, null);
            ILocation2D item = list.AddNew();

            UMan.Instance().Undo();
            Assert.False(list.Contains(item.Id));
            UMan.Instance().Redo();
            // Redo puts the item back at index 0 of the then-empty list.
            Assert.Equal(0, list.GetIndexOf(item.Id));
        }

        [Fact]
        public void ValidationErrorsListOnlyItemsWithErrors()
        {
            var list = new Result2DMapList(null, null);
            IResult2DMap valid = list.AddNew();
            IResult2DMap invalid = list.AddNew();
            valid.FilePath = "map.dfs2";
            invalid.FilePath = "map2.dfs2";
            invalid.Frequency = 0;

            Assert.False(list.ValidateData());
            // Errors are keyed by item id and then by property name; the valid item gets no entry
            // at all.
            Assert.Equal(new[] { invalid.Id }, list.ValidationErrors.Keys);
            Assert.Equal(new[] { "Frequency" }, list.ValidationErrors[invalid.Id].Keys);

            // Fixing the frequency clears the error on the next validation.
            invalid.Frequency = 2;
            Assert.True(list.ValidateData());
        }

        [Fact]
        public void SimpleValueListEditsAreUndoneAndReported()
        {
            var maps = new Result2DMapList(null, null);
            IResult2DMap map = maps.AddNew();
            var notices = new List<FloodingDataChangedEventArgs>();
            maps.ListDataChanged += (sender, e) => notices.Add(e);
            ISimpleValueList<int> itemTypes = map.ItemTypes;

            itemTypes.Add(3);
            itemTypes.Add(5);
            // The failed Remove leaves no undo step, since the following Undo takes back the Add
            // of 5.
            Assert.False(itemTypes.Remove(7));
            UMan.Instance().Undo();
            Assert.Equal(new[] { 3 }, itemTypes.ToList());
            UMan.Instance().Redo();
            itemTypes.Remove(3);
            UMan.Instance().Undo();
            // As with item lists, undoing a removal appends the value, giving 5 then 3.
            Assert.Equal(new[] { 5, 3 }, itemTypes.ToList());

            itemTypes.Assign(new[] { 9 });
            UMan.Instance().Undo();
            Assert.Equal(new[] { 5, 3 }, itemTypes.ToList());

            itemTypes.Clear();
            UMan.Instance().Undo();
            Assert.Equal(new[] { 5, 3 }, itemTypes.ToList());

            itemTypes.Restore(new List<int> { 1 });
            // Undoing Restore leaves the list empty rather than back at 5 and 3.
            UMan.Instance().Undo();
            Assert.Equal(0, itemTypes.Count);

            Assert.Equal(7, notices.Count);
            // Value-list edits reach the owning map list wrapped twice: the first inner args name
            // ItemTypes and the next level carries the Add.
            Assert.Equal("ItemTypes", notices[0].InnerArgs.PropertyName);
            Assert.Equal(FloodingDataChangedAction.Add, notices[0].InnerArgs.InnerArgs.Action);
        }
    }
}
