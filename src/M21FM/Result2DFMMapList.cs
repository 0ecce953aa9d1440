/*
 * Holds the 2D FM result map items of a parent object and builds each new item as a Result2DFMMap
 * owned by this list.
 */
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    public class Result2DFMMapList : SimpleList<IResult2DFMMap>
    {
        public Result2DFMMapList(INotificationDelegator parent)
            : base(parent, null)
        {

        }

        public override IResult2DFMMap CreateItemObj(string id = null)
        {
            return new Result2DFMMap(this, id);
        }
    }
}
