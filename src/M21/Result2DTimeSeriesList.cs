/*
 * Notifying list of 2D result time series; the base class takes parent and refresh root, while
 * CreateItemObj builds each item from the list and a possibly null id.
 */
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Flooding.DataModule.Basics;

namespace LANNOLOR.Flooding.DataModule.M21
{
    public class Result2DTimeSeriesList : SimpleList<IResult2DTimeSeries>
    {
        public Result2DTimeSeriesList(INotificationDelegator parent, object refreshRoot)
            : base(parent, refreshRoot)
        {

        }

        public override IResult2DTimeSeries CreateItemObj(string id = null)
        {
            return new Result2DTimeSeries(this, id);
        }
    }
}
