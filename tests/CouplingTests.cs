using System.Collections.Generic;
using LANNOLOR.Flooding.Interface.DataModule;
using Xunit;

namespace LANNOLOR.Flooding.DataModule.Tests
{
    public class CouplingTests
    {
        [Fact]
        public void CouplingsGetUniqueNamesAndPassOnLocationChanges()
        {
            var couplings = new FloodingDataContainer().CouplingsContainer.Couplings;
            var notices = new List<FloodingDataChangedEventArgs>();
            couplings.ListDataChanged += (sender, e) => notices.Add(e);
            ICoupling first = couplings.AddNew();
            ICoupling second = couplings.AddNew();
            first.Name = "Coupling_2";

            Assert.Equal("Coupling_1", second.Name);
            Assert.Equal("Coupling_3", couplings.AddNew().Name);

            notices.Clear();
            first.LocationList.AddNew();
            Assert.Single(notices);
            Assert.Equal(FloodingDataChangedAction.Changed, notices[0].Action);
            Assert.Equal(first.Id, notices[0].PropertyName);
            Assert.Equal(FloodingDataChangedAction.Add, notices[0].InnerArgs.Action);
        }

        [Fact]
        public void ModuleFilePathsAreKeptAndTheirEventReachesTheHost()
        {
            var couplings = new FloodingDataContainer().CouplingsContainer;
            FloodingDataChangedEventArgs notice = null;
            couplings.ModelSetupFilePathChanged += (sender, e) => notice = e;

            couplings.M2DModuleFilePath = "model.m21";
            couplings.MRiverModuleFilePath = "river.sim11";
            couplings.MUrbanModuleFilePath = "urban.mex";
            couplings.FireDomainFilePathChanged(new FloodingDataChangedEventArgs(FloodingDataChangedAction.Set, couplings.M2DModuleFilePath, "M2DModuleFilePath"));

            Assert.Equal("model.m21", notice.AffectedInstanceInfo.Instance);
            Assert.Equal("river.sim11", couplings.MRiverModuleFilePath);
            Assert.Equal("urban.mex", couplings.MUrbanModuleFilePath);
        }
    }
}
