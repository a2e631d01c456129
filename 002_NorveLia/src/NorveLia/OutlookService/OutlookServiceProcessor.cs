using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NorveLia.OutlookService
{
    class OutlookServiceProcessor
    {
        /// <summary>
        /// The Outlook application is taken from the running add-in module when this object is
        /// constructed.
        /// </summary>
        private Microsoft.Office.Interop.Outlook._Application OutlookApps;
        public OutlookServiceProcessor()
        {
            OutlookApps = AddinModule.CurrentInstance.OutlookApp;
        }

        /// <summary>
        /// Only the default calendar and its direct subfolders are listed, keyed by EntryID. The
        /// default calendar comes first.
        /// </summary>
        public Dictionary<string, string> GetCalendars()
        {
            var calendars = new Dictionary<string, string>();

            var session = OutlookApps.Session;
            var defaultSingleCalendar = session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Microsoft.Office.Interop.Outlook.Folder;
            calendars.Add(defaultSingleCalendar.EntryID, defaultSingleCalendar.Name);
            var folders = defaultSingleCalendar.Folders;
            foreach (Folder folder in folders)
            {
                calendars.Add(folder.EntryID,folder.Name);
                // Each subfolder is released as soon as its ID and name are copied.
                Marshal.ReleaseComObject(folder);
            }

            Marshal.ReleaseComObject(folders);
            Marshal.ReleaseComObject(defaultSingleCalendar);
            Marshal.ReleaseComObject(session);


            return calendars;
        }
    }
}
