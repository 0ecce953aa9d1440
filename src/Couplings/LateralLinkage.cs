/*
 * An ILateralLinkage with no state; each Coupling creates its own.
 */
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.Couplings
{
    public class LateralLinkage : ILateralLinkage
    {
        public LateralLinkage()
        {
            ;
        }
    }
}
