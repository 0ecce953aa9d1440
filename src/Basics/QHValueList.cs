/*
 * A SimpleList that creates QHValue items for AddNew and other base-class callers.
 */
namespace LANNOLOR.Flooding.DataModule.Basics
{
    using LANNOLOR.Flooding.DataModule.M21;
    using LANNOLOR.Flooding.Interface.DataModule;

    public class QHValueList : SimpleList<IQHValue>
    {
        public QHValueList(INotificationDelegator parent, object refreshRoot)
            : base(parent,refreshRoot)
        {
        }

        public override IQHValue CreateItemObj(string id = null)
        {
            // The new item gets this list as its parent and shares the list's refresh root.
            return new QHValue(this, this.RefreshRoot, id);
        }
    }
}
