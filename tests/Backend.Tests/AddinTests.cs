using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using NorveLia;
using TalveVex;
using Xunit;

namespace Backend.Tests
{
    public class AddinTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 14, 9, 0, 0);

        /// <summary>
        /// Without this handler, an exception thrown in a form's Load would not be reported the way
        /// the host reports it.
        /// </summary>
        static AddinTests()
        {
            // As the host does: an exception in a form's Load (GetCalendars on plain objects) is
            // reported, and the form still shows.
            System.Windows.Forms.Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception);
        }

        /// <summary>
        /// The add-in as the host starts it, on a stand-in Outlook with one calendar subfolder.
        /// </summary>
        private static AddinModule StartAddin(out Folder calendar)
        {
            var outlook = new Microsoft.Office.Interop.Outlook.Application();
            calendar = outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            calendar.Folders.Add(new Folder("Team"));
            var addin = new AddinModule { HostApplication = outlook };
            // Must come after HostApplication is set, since the startup handler reads the calendar
            // from OutlookApp.
            addin.RaiseAddinStartupComplete();
            return addin;
        }

        [Fact]
        public void SavingAChangedCalendarItemMovesItsReminder()
        {
            var logic = TestBackEnd.SignIn();
            StartAddin(out var calendar);
            var entryId = Guid.NewGuid().ToString("N");
            TestBackEnd.Insert(logic, entryId, Start);

            var item = new AppointmentItem(calendar, entryId) { Start = Start.AddDays(1), End = Start.AddDays(1).AddHours(2) };
            calendar.Items.Add(item);
            // Save raises the calendar's ItemChange event, which the add-in has listened to since
            // startup. The reminder should then take the item's times (a day later, two hours
            // long) and keep the Custom1 and MinutesBeforeHand values stored by Insert.
            item.Save();
            // With the flag false the key is the entry ID alone, so the old start still finds the
            // moved reminder.
            var stored = JsonConvert.DeserializeObject<Appointment>(logic.SelectAppointment(entryId, Start, false));
            Assert.Equal(item.Start, stored.StartTime);
            Assert.Equal(item.End, stored.EndTime);
            Assert.Equal("Room 4", stored.Custom1);
            Assert.Equal(60, stored.MinutesBeforeHand);

            // This item is never added to calendar.Items, but its Parent is the calendar, so Save
            // still raises the event. No reminder is stored under its ID, so AppointmentWrite
            // returns early and nothing is created.
            var unknown = new AppointmentItem(calendar, Guid.NewGuid().ToString("N")) { Start = Start, End = Start.AddHours(1) };
            unknown.Save();
            Assert.Equal("false", logic.CheckAppointment(unknown.EntryID, Start, false));
        }

        [Fact]
        public void OptionsButtonShowsTheListsAndSaveStoresTheChoices()
        {
            TestBackEnd.SignIn();
            // These settings are set to the second or third entries so the test can show the
            // dialog preselects them and that Save replaces them.
            AppointmentReminder.Default.Script = 2;
            AppointmentReminder.Default.DefaultSchedule = 2;
            AppointmentReminder.Default.DefaultTime = "2880";
            AppointmentReminder.Default.SendEmail = false;
            var addin = StartAddin(out _);
            var shown = new List<string>();
            EventHandler onIdle = null;
            // ShowDialog blocks PerformClick until the dialog closes, so this Idle handler drives
            // the dialog from inside its message loop. It waits until the form is open, modal and
            // visible, then unsubscribes so it runs only once.
            onIdle = (sender, e) =>
            {
                var options = (Form)System.Windows.Forms.Application.OpenForms["Options"];
                if (options == null || !options.Modal || !options.Visible)
                {
                    return;
                }
                System.Windows.Forms.Application.Idle -= onIdle;
                try
                {
                    foreach (var name in new[] { "ddlScript", "ddlSchedule", "ddlWhen" })
                    {
                        var combo = (ComboBox)options.Controls.Find(name, true).Single();
                        // Records the item count and the preselected text, for example "3:2 days
                        // before" for three send times with 2880 chosen.
                        shown.Add(combo.Items.Count + ":" + ((KeyValuePair<string, string>)combo.SelectedItem).Value);
                        combo.SelectedIndex = 0;
                    }
                    ((CheckBox)options.Controls.Find("chkEmail", true).Single()).Checked = true;
                    ((Button)options.Controls.Find("buttonSave", true).Single()).PerformClick();
                }
                finally
                {
                    // Never leave the dialog open, even when a step above fails.
                    options.Close();
                }
            };
            System.Windows.Forms.Application.Idle += onIdle;

            addin.adxRibbonButtonOptions.PerformClick();

            // After index 0 is chosen and Email is ticked, Save should store the first entries:
            // script 1, schedule 1, 60 minutes, and email on.
            Assert.Equal(new[] { "2:Reminder with room", "2:Every day", "3:2 days before" }, shown);
            Assert.Equal(1, AppointmentReminder.Default.Script);
            Assert.Equal(1, AppointmentReminder.Default.DefaultSchedule);
            Assert.Equal("60", AppointmentReminder.Default.DefaultTime);
            Assert.True(AppointmentReminder.Default.SendEmail);
        }
    }
}
