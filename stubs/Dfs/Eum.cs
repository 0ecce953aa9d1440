// Stand-in for the unit library (item types and units of dfs files),
// which is not part of this project. Only the members that the data module names are here.
namespace LANNOLOR.Generic.MikeZero
{
    public enum eumItem
    {
        eumIBedLevel,
        eumIWaterLevel
    }

    public enum eumUnit
    {
        eumUsec,
        eumUmeter
    }

    /// <summary>
    /// An item type with its unit.
    /// </summary>
    public class eumQuantity
    {
        public eumItem Item { get; set; }
        public eumUnit Unit { get; set; }

        public static eumQuantity Create(eumItem item, eumUnit unit)
        {
            return new eumQuantity { Item = item, Unit = unit };
        }
    }
}
