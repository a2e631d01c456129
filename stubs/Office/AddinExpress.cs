// Stand-in for Add-in Express (AddinExpress.MSO), which can't be had here: only the members that
// the add-in calls, plus what the host example needs to raise them.
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    /// <summary>
    /// Base of the add-in module that the host loads. The host sets HostApplication and raises
    /// startup complete.
    /// </summary>
    public class ADXAddinModule : Component
    {
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; set; }

        public event EventHandler AddinStartupComplete;

        public void RaiseAddinStartupComplete()
        {
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ADXRibbonButton : Component
    {
        public ADXRibbonButton(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get; set; }

        public event EventHandler OnClick;

        /// <summary>
        /// What the host calls when the user clicks the button.
        /// </summary>
        public void PerformClick()
        {
            OnClick?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ADXCancelEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// Listens to the items of one folder; only ItemChange is ever raised here.
    /// </summary>
    public abstract class ADXOutlookItemsEvents
    {
        protected ADXOutlookItemsEvents(ADXAddinModule module)
        {
        }

        public void ConnectTo(object folder)
        {
            ((Folder)folder).ItemChange += item => ItemChange(item, folder);
        }

        public abstract void ItemAdd(object item, object sourceFolder);

        public abstract void ItemChange(object item, object sourceFolder);

        public abstract void ItemRemove(object sourceFolder);

        public abstract void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e);

        public abstract void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e);
    }
}
