/*
 * Reacts to Outlook item events by subclassing the Add-in Express items-events base. Only a change
 * to an item does any work: it passes the item to the add-in module's current instance. Adds,
 * removals and moves are ignored.
 */
using AddinExpress.MSO;


namespace NorveLia
{
    public class OutlookItemsEventsClass : AddinExpress.MSO.ADXOutlookItemsEvents
    {
        public OutlookItemsEventsClass(ADXAddinModule module)
            : base(module)
        {
        }

        public override void ItemAdd(object item, object sourceFolder)
        {
        }

        public override void ItemChange(object item, object sourceFolder)
        {
            // The item arrives as an untyped object, and this call depends on the static
            // CurrentInstance already being set.
            AddinModule.CurrentInstance.AppointmentWrite(item);
        }

        public override void ItemRemove(object sourceFolder)
        {
        }

        public override void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e)
        {
        }

        public override void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e)
        {
        }
    }
}
