/*
 * Notifying list of 2D result maps; the base class takes parent and refresh root, while
 * CreateItemObj builds each item from the list and an id.
 */
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Flooding.DataModule.Basics;

namespace LANNOLOR.Flooding.DataModule.M21
{
    public class Result2DMapList:SimpleList<IResult2DMap>
    {
        public Result2DMapList(INotificationDelegator parent, object refreshRoot)
            : base(parent, refreshRoot)
        {

        }

        public override IResult2DMap CreateItemObj(string id = null)
        {
            return new Result2DMap(this, id);
        }
    }
}
