// Host example standing in for Outlook: it loads the add-in, gives it the stand-in Outlook
// application and passes it the user's actions, typed on standard input.
// Usage: OutlookHost.exe SERVER_URL USER PASSWORD, then the commands
//   options                        clicks the add-in's Options ribbon button
//   change ENTRY_ID START END      sets a calendar item's times (ISO dates) and saves it
//   quit
using System;
using System.Globalization;
using Microsoft.Office.Interop.Outlook;
using NorveLia;
using TalveVex;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            AppointmentReminder.Default.ServerUrl = args[0];
            AppointmentReminder.Default.UserName = args[1];
            AppointmentReminder.Default.Password = args[2];
            AppointmentReminder.Default.Save();

            // An exception in the add-in's windows is reported and the window goes on, as in Outlook.
            System.Windows.Forms.Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception);
            var outlook = new Application();
            var calendar = outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            calendar.Folders.Add(new Folder("Team"));
            var addin = new AddinModule { HostApplication = outlook };
            addin.RaiseAddinStartupComplete();

            Console.WriteLine("Commands: options | change ENTRY_ID START END | quit");
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 1 && words[0] == "options")
                {
                    addin.adxRibbonButtonOptions.PerformClick();
                }
                else if (words.Length == 4 && words[0] == "change")
                {
                    var item = calendar.Items.Find(i => i.EntryID == words[1]);
                    if (item == null)
                    {
                        item = new AppointmentItem(calendar, words[1]);
                        calendar.Items.Add(item);
                    }
                    item.Start = DateTime.Parse(words[2], CultureInfo.InvariantCulture);
                    item.End = DateTime.Parse(words[3], CultureInfo.InvariantCulture);
                    item.Save();
                    Console.WriteLine("saved " + item.EntryID);
                }
                else
                {
                    Console.WriteLine("Commands: options | change ENTRY_ID START END | quit");
                }
            }
        }
    }
}
