/*
 * Holds the coupling setup: a root CouplingList with no parent or refresh root, three module file
 * paths, and an event raised on request. With no parent, list changes reach subscribers of the
 * list's ListDataChanged event instead of passing upward. Setting a path raises nothing; callers
 * must call FireDomainFilePathChanged themselves.
 */
namespace LANNOLOR.Flooding.DataModule.Couplings
{
    #region

    using System;

    using LANNOLOR.Flooding.Interface.DataModule;

    #endregion

    /// <summary>
    /// Class CouplingsDataContainer
    /// </summary>
    public class CouplingsDataContainer : ICouplingsDataContainer
    {
        private string _m2DModuleFilePath;
        private string _mRiverModuleFilePath;
        private string _mUrbanModuleFilePath;

        public CouplingsDataContainer()
        {
            // With a null refresh root, each list change refreshes the list itself in the
            // TypeDescriptor cache.
            Couplings = new CouplingList(null, null);
        }

        public string M2DModuleFilePath 
        {
            get
            {
                return _m2DModuleFilePath;
            }

            set
            {
                _m2DModuleFilePath = value;
            }
        }

        public string MRiverModuleFilePath
        {
            get
            {
                return _mRiverModuleFilePath;
            }

            set
            {
                _mRiverModuleFilePath = value;
            }
        }

        public string MUrbanModuleFilePath
        {
            get
            {
                return _mUrbanModuleFilePath;
            }

            set
            {
                _mUrbanModuleFilePath = value;
            }
        }

        #region ICouplingsDataContainer Members

        public ISimpleList<ICoupling> Couplings { get; private set; }

        public event EventHandler<FloodingDataChangedEventArgs> ModelSetupFilePathChanged;

        public void FireDomainFilePathChanged(FloodingDataChangedEventArgs args)
        {
            // Raised with this container as sender and whatever args the caller passes.
            if (this.ModelSetupFilePathChanged != null)
            {
                this.ModelSetupFilePathChanged(this, args);
            }
        }

        #endregion
    }
}
