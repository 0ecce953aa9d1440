namespace LANNOLOR.Flooding.DataModule.Couplings
{
    #region

    using System;
    using System.ComponentModel;

    using LANNOLOR.Flooding.Interface;
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.Flooding.DataModule.Basics;
    using LANNOLOR.Flooding.DataModule.M21;

    #endregion

    public class Coupling : ICoupling
    {
        private string _name;

        public Coupling(INotificationDelegator parent, string id = null)
        {
            Parent = parent;
            Id = id ?? Guid.NewGuid().ToString();
            // The parent must be a SimpleList of couplings, or this cast throws; the name is taken
            // from that list's running counter.
            _name = ((SimpleList<ICoupling>)parent).CreateUniqueName("Coupling_");

            // The location list reports to the coupling, which passes its changes on as changes
            // of this coupling; the coupling is also the refresh root.
            LocationList = new Location2DList(this, this);
            Lateral = new LateralLinkage();
        }

        [Browsable(false)]
        internal INotificationDelegator Parent { get; set; }

        #region ICoupling Members

        [Browsable(false)]
        public string Id { get; private set; }
        public string Name
        { 
            get
            {
                return _name;
            }

            set
            {
                // Any value is accepted, so names set here are not checked for uniqueness; only
                // the generated default name is.
                _name = value;
            }
        }

        public int CouplingType { get; set; }

        public int Connection2D { get; set; }

        public int LocationType { get; set; }

        public ISimpleList<ILocation2D> LocationList { get; private set; }

        #region ILateralLinkage Members

        public ILateralLinkage Lateral { get; private set; }

        #endregion

        #endregion

        public void FireDataContentChanged(object sender, FloodingDataChangedEventArgs args)
        {
            // Changes of the location list go upward as changes of this coupling too.
            Parent.FireDataContentChanged(this, args);
        }
    }
}
