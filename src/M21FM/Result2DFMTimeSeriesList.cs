/*
 * Holds a parent object's 2D FM time-series results and builds each new item as a
 * Result2DFMTimeSeries owned by this list, which that constructor needs in order to pick a unique
 * name.
 */
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    public class Result2DFMTimeSeriesList : SimpleList<IResult2DFMTimeSeries>
    {
        public Result2DFMTimeSeriesList(INotificationDelegator parent)
            : base(parent, null)
        {

        }

        public override IResult2DFMTimeSeries CreateItemObj(string id = null)
        {
            return new Result2DFMTimeSeries(this, id);
        }
    }
}
