/*
 * Groups the three kinds of 2D result output lists, for maps, time series and discharges. All
 * three are created empty when the object is built, each with a null argument, and only this class
 * can replace them.
 */
using LANNOLOR.UndoRedoManager;
using LANNOLOR.Flooding.Interface.DataModule;

namespace LANNOLOR.Flooding.DataModule.M21FM
{
    public class M21FMResultSpec : IM21FMResultSpec
    {
        public ISimpleList<IResult2DFMMap> Result2DMapList { get; private set; }

        public ISimpleList<IResult2DFMTimeSeries> Result2DTimeSeriesList { get; private set; }

        public ISimpleList<IResult2DFMDischarge> Result2DDischargeList { get; private set; }

        public M21FMResultSpec()
        {
            Result2DMapList = new Result2DFMMapList(null);
            Result2DTimeSeriesList = new Result2DFMTimeSeriesList(null);
            Result2DDischargeList = new Result2DFMDischargeList(null);
        }
    }
}
