/*
 * Checks two things about the coupling list of a new FloodingDataContainer: new couplings get
 * default "Coupling_N" names that skip names already in use, and a change inside one coupling's
 * location list reaches listeners of the coupling list as a single Changed notice that wraps the
 * inner one.
 */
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

            // After the first coupling takes the name "Coupling_2", the second must hold
            // "Coupling_1", and the next new coupling gets "Coupling_3", the lowest free number.
            Assert.Equal("Coupling_1", second.Name);
            Assert.Equal("Coupling_3", couplings.AddNew().Name);

            // The notices from the three AddNew calls and the rename are cleared, so Single below
            // counts only the location add.
            notices.Clear();
            first.LocationList.AddNew();
            Assert.Single(notices);
            Assert.Equal(FloodingDataChangedAction.Changed, notices[0].Action);
            // The outer notice names the changed coupling by its Id in PropertyName and carries
            // the location list's own Add notice as InnerArgs.
            Assert.Equal(first.Id, notices[0].PropertyName);
            Assert.Equal(FloodingDataChangedAction.Add, notices[0].InnerArgs.Action);
        }
    }
}
