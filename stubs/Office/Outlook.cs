// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which can't be had here:
// only the members that the add-in calls, plus what the host example needs to raise them.
// Plain objects, not COM objects.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9
    }

    public interface _Application
    {
        NameSpace Session { get; }
    }

    /// <summary>
    /// The running Outlook, as the host example makes it: one session with a default calendar.
    /// </summary>
    public class Application : _Application
    {
        public NameSpace Session { get; } = new NameSpace();
    }

    public class NameSpace
    {
        private readonly Folder calendar = new Folder("Calendar");

        public Folder GetDefaultFolder(OlDefaultFolders folderType)
        {
            return calendar;
        }
    }

    public class Folder
    {
        public Folder(string name)
        {
            Name = name;
            EntryID = Guid.NewGuid().ToString("N");
        }

        public string EntryID { get; }

        public string Name { get; }

        public List<Folder> Folders { get; } = new List<Folder>();

        public List<AppointmentItem> Items { get; } = new List<AppointmentItem>();

        /// <summary>
        /// Raised when an item of this folder is saved.
        /// </summary>
        public event Action<object> ItemChange;

        internal void OnItemChange(object item)
        {
            ItemChange?.Invoke(item);
        }
    }

    public class AppointmentItem
    {
        public AppointmentItem(Folder parent, string entryID)
        {
            Parent = parent;
            EntryID = entryID;
        }

        public object Parent { get; }

        public string EntryID { get; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        /// <summary>
        /// Tells the listeners of the item's folder that the item changed.
        /// </summary>
        public void Save()
        {
            ((Folder)Parent).OnItemChange(this);
        }
    }
}
