/*
 * Holds discharge result items and builds each new one with this list as its parent, which the
 * item's constructor casts for unique naming.
 */
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    public class Result2DFMDischargeList : SimpleList<IResult2DFMDischarge>
    {
        public  Result2DFMDischargeList(INotificationDelegator parent)
            : base(parent, null)
        {
        }
        public override IResult2DFMDischarge CreateItemObj(string id = null)
        {
            return new Result2DFMDischarge(this, id);
        }
    }
}
