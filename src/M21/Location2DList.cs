/*
 * Keeps a list of 2D locations; each new item is a Location2D that gets this list as its parent
 * and shares its refresh root.
 */
using LANNOLOR.Flooding.DataModule.Basics;
using LANNOLOR.Flooding.Interface.DataModule;
namespace LANNOLOR.Flooding.DataModule.M21
{
    public class Location2DList : SimpleList<ILocation2D>
    {
	    public Location2DList(INotificationDelegator parent, object refreshRoot): base(parent, refreshRoot)
	    {
		}

		public override ILocation2D CreateItemObj(string id = null)
		{
			return new Location2D(this, this.RefreshRoot, id);
		}
	}
}
