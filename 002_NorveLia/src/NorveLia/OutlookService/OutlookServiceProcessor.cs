/*
 * Collects the user's Outlook calendar folders from the running add-in's Outlook instance as a map
 * from each folder's EntryID to its display name, for callers such as the options form to list and
 * identify them.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NorveLia.OutlookService
{
    class OutlookServiceProcessor
    {
        private _Application outlookApp;
        public OutlookServiceProcessor()
        {
            outlookApp = AddinModule.CurrentInstance.OutlookApp;
        }

        public Dictionary<string, string> GetCalendars()
        {
            var calendars = new Dictionary<string, string>();

            var session = outlookApp.Session;
            var defaultCalendar = session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
            calendars.Add(defaultCalendar.EntryID, defaultCalendar.Name);
            var folders = defaultCalendar.Folders;
            // Only direct subfolders of the default calendar are visited, not deeper nested ones.
            foreach (Folder folder in folders)
            {
                calendars.Add(folder.EntryID,folder.Name);
                // Each COM wrapper is released once its strings are copied, so only plain strings
                // leave this method.
                Marshal.ReleaseComObject(folder);
            }

            Marshal.ReleaseComObject(folders);
            Marshal.ReleaseComObject(defaultCalendar);
            Marshal.ReleaseComObject(session);


            return calendars;
        }
    }
}
