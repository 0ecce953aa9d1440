using LANNOLOR.Flooding.DataModule;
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
            container.UndoManager.Undo();

            Assert.Equal(oldName, boundary.Name);
        }
    }
}
