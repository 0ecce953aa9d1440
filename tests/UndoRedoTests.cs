/*
 * Checks that edits made inside one transaction are undone and redone as one step. Each commit,
 * undo and redo raises one BoundaryDataChanged notice with the label given to
 * PushTransactionEndNotification.
 */
using System.Collections.Generic;
using LANNOLOR.Flooding.Interface.DataModule;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class UndoRedoTests
    {
        [Fact]
        public void TransactionIsOneStepWithOneEndNoticeEachTime()
        {
            var container = new FloodingDataContainer();
            var boundaries = container.M21Container.Boundaries;
            IM21Boundary boundary = boundaries.AddNew();
            string oldName = boundary.Name;
            var notices = new List<FloodingDataChangedEventArgs>();
            boundaries.BoundaryDataChanged += (sender, e) => notices.Add(e);

            container.UndoManager.StartTransaction();
            boundary.Name = "Weir 1";
            boundary.FromX = 12;
            // The label set here travels in InnerArgs.PropertyName of every notice for this
            // transaction.
            boundary.PushTransactionEndNotification("Edit boundary");
            container.UndoManager.CommitTransaction();
            // One Undo reverses both the name and the FromX change, since the commit grouped them
            // into a single step.
            container.UndoManager.Undo();

            Assert.Equal(oldName, boundary.Name);
            Assert.Equal(0, boundary.FromX);
            container.UndoManager.Redo();
            Assert.Equal("Weir 1", boundary.Name);
            Assert.Equal(12, boundary.FromX);
            // Three notices arrive, one each for the commit, the undo and the redo, and the
            // separate property changes raise none of their own.
            Assert.Equal(3, notices.Count);
            Assert.All(notices, e => Assert.Equal("Edit boundary", e.InnerArgs.PropertyName));
            // The outer PropertyName carries the Id of the boundary that changed.
            Assert.All(notices, e => Assert.Equal(boundary.Id, e.PropertyName));
        }
    }
}
