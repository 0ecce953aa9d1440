/*
 * A SimpleList that creates Coupling items for AddNew and other base-class callers.
 */
namespace LANNOLOR.Flooding.DataModule.Couplings
{
    using LANNOLOR.Flooding.DataModule.Basics;
    using LANNOLOR.Flooding.Interface.DataModule;

    public class CouplingList : SimpleList<ICoupling>
    {
        public CouplingList(INotificationDelegator parent, object refreshRoot) : base(parent, refreshRoot)
        {
        }

        public override ICoupling CreateItemObj(string id = null)
        {
            // The coupling casts this parent back to SimpleList to draw its unique Coupling_ name.
            return new Coupling(this, id);
        }
    }
}
