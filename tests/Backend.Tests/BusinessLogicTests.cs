/*
 * Runs BusinessLogic against the test back end, one feature at a time: sign-in, country code, the
 * cached and raw lists, single and recurring reminders, replies, status, reply classification,
 * logging, and a customer's dropdown name. Each test signs in through TestBackEnd and uses a fresh
 * GUID as its entry ID, so stored reminders from other tests don't interfere. Several tests change
 * AppointmentReminder.Default and rely on the next SignIn to set the server and account again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalveVex;
using Xunit;

namespace Backend.Tests
{
    public class BusinessLogicTests
    {
        /// <summary>
        /// The same start date as the add-in tests, 14 Dec 2026 at 09:00, with no time zone kind.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 14, 9, 0, 0);

        private static Appointment Select(BusinessLogic logic, string entryId, DateTime start, bool single = false)
        {
            return JsonConvert.DeserializeObject<Appointment>(logic.SelectAppointment(entryId, start, single));
        }

        [Fact]
        public void SignInCheckReturnsTheBackEndsAnswerAndNullOnFailure()
        {
            var logic = TestBackEnd.SignIn();
            Assert.Equal("true", logic.CheckUserNameAndPasword("demo", "demo-password"));
            Assert.Equal("false", logic.CheckUserNameAndPasword("demo", "wrong"));
            // Nothing listens on port 1, so the call fails, and the sign-in check gives null
            // rather than "false".
            AppointmentReminder.Default.ServerUrl = "http://127.0.0.1:1/apioutlook/";
            Assert.Null(logic.CheckUserNameAndPasword("demo", "demo-password"));
        }

        [Fact]
        public void CountryCodeIsStoredWithActiveAndAFailureLeavesTheSettings()
        {
            var logic = TestBackEnd.SignIn();
            AppointmentReminder.Default.CountryCode = "XX";
            AppointmentReminder.Default.Active = false;
            // A wrong password must leave both CountryCode and Active as they were. The correct
            // password then sets "NZ" and turns Active on.
            logic.UpdateCountryCode("demo", "wrong");
            Assert.Equal("XX", AppointmentReminder.Default.CountryCode);
            Assert.False(AppointmentReminder.Default.Active);

            logic.UpdateCountryCode("demo", "demo-password");
            Assert.Equal("NZ", AppointmentReminder.Default.CountryCode);
            Assert.True(AppointmentReminder.Default.Active);
        }

        [Fact]
        public void CachedListsFetchOnceUntilClearCache()
        {
            TestBackEnd.SignIn();
            // Clears first, so the lists are fetched in this test and not taken from one that ran
            // before.
            BusinessLogic.ClearCache();
            var scripts = BusinessLogic.Scripts;
            Assert.Equal(new[] { "Standard reminder", "Reminder with room" }, scripts.Select(s => s.Name));
            Assert.Equal(2, scripts[1].Pk_ScriptID);
            Assert.True(scripts[1].Custom1Enabled && scripts[1].Custom1Required);
            Assert.False(scripts[0].Custom2Enabled);
            Assert.Equal("Room", scripts[1].Custom1Name);
            Assert.Equal("Every day", BusinessLogic.Schedules.Single(s => s.PK_ScheduleID == 2).Description);
            Assert.Equal(new[] { "60", "1440", "2880" }, BusinessLogic.SendTimes.Select(s => s.minutes));

            var schedules = BusinessLogic.Schedules;
            var sendTimes = BusinessLogic.SendTimes;
            // With the password now wrong a new fetch would fail, so getting the same instances
            // back proves the lists were not fetched again.
            AppointmentReminder.Default.Password = "wrong";
            Assert.Same(scripts, BusinessLogic.Scripts);
            Assert.Same(schedules, BusinessLogic.Schedules);
            Assert.Same(sendTimes, BusinessLogic.SendTimes);

            BusinessLogic.ClearCache();
            // Once the cache is cleared, the failed fetch under the wrong password leaves the list
            // null. After SignIn, fresh instances come back.
            Assert.Null(BusinessLogic.Scripts);
            TestBackEnd.SignIn();
            Assert.NotSame(scripts, BusinessLogic.Scripts);
            Assert.NotSame(schedules, BusinessLogic.Schedules);
            Assert.NotSame(sendTimes, BusinessLogic.SendTimes);
        }

        [Fact]
        public void RawListsAreTheBackEndsJson()
        {
            var logic = TestBackEnd.SignIn();
            // The raw JSON keeps the back end's field names as they are: "Name" and "Description"
            // with capitals, but "name" in lower case for send times.
            Assert.Equal("Reminder with room", (string)JArray.Parse(logic.GetScripts())[1]["Name"]);
            Assert.Equal("Weekdays", (string)JArray.Parse(logic.GetSchedules())[0]["Description"]);
            Assert.Equal("1 day before", (string)JArray.Parse(logic.GetSendTimes())[1]["name"]);
            AppointmentReminder.Default.Password = "wrong";
            Assert.Null(logic.GetScripts());
        }

        [Fact]
        public void InsertThenSelectWithAndWithoutTheSingleKey()
        {
            var logic = TestBackEnd.SignIn();
            var entryId = Guid.NewGuid().ToString("N");
            Assert.NotEmpty(TestBackEnd.Insert(logic, entryId, Start));
            var stored = Select(logic, entryId, Start);
            Assert.Equal(Start, stored.StartTime);
            Assert.Equal(Start.AddHours(1), stored.EndTime);
            Assert.Equal(2, stored.FK_ScriptID);
            Assert.Equal(60, stored.MinutesBeforeHand);
            Assert.True(stored.SendSMS && stored.SendEmail && !stored.SendPhoneCall);
            Assert.Equal("Room 4", stored.Custom1);

            // The Single setting alone, or the flag alone, keeps the plain key.
            var other = Guid.NewGuid().ToString("N");
            // The Single setting is still off here, so the flag alone doesn't change the key, and
            // a check without the flag finds the reminder.
            TestBackEnd.Insert(logic, other, Start, true);
            Assert.Equal("true", logic.CheckAppointment(other, Start, false));
            logic.DeleteAppointment(other, Start, false);

            // With both the setting and the flag on, the reminder is not found under the plain
            // key, only by a lookup that also passes true.
            TestBackEnd.SignIn(single: true);
            TestBackEnd.Insert(logic, other, Start, true);
            Assert.Equal("false", logic.CheckAppointment(other, Start, false));
            Assert.Equal(Start, Select(logic, other, Start, true).StartTime);
        }

        [Fact]
        public void UpdateInSingleModeMovesTheReminderToTheNewKey()
        {
            var logic = TestBackEnd.SignIn(single: true);
            var entryId = Guid.NewGuid().ToString("N");
            TestBackEnd.Insert(logic, entryId, Start, true);
            var moved = Start.AddDays(1);
            // The old start is passed last and the new times before it. In single mode the start
            // is part of what finds a reminder, so afterwards only the new start finds it.
            Assert.NotEmpty(logic.UpdateAppointment(entryId, "Ann", "1", "1440", "021555123", "", "", true, false, false, moved, moved.AddHours(2), "2", "", "", "", Start, true));
            Assert.Equal("false", logic.CheckAppointment(entryId, Start, true));
            var stored = Select(logic, entryId, moved, true);
            Assert.Equal(moved.AddHours(2), stored.EndTime);
            Assert.Equal(1440, stored.MinutesBeforeHand);
        }

        [Fact]
        public void CheckAnswersWhetherAReminderIsStored()
        {
            var logic = TestBackEnd.SignIn();
            var entryId = Guid.NewGuid().ToString("N");
            Assert.Equal("false", logic.CheckAppointment(entryId, Start, false));
            TestBackEnd.Insert(logic, entryId, Start);
            Assert.Equal("true", logic.CheckAppointment(entryId, Start, false));
        }

        [Fact]
        public void DeleteRemovesTheReminder()
        {
            var logic = TestBackEnd.SignIn();
            var entryId = Guid.NewGuid().ToString("N");
            TestBackEnd.Insert(logic, entryId, Start);
            logic.DeleteAppointment(entryId, Start, false);
            Assert.Equal("", logic.SelectAppointment(entryId, Start, false));
        }

        /// <summary>
        /// Makes one occurrence a week starting 14 Dec 2026, each one hour long. The times are
        /// written as en-NZ strings, with the day before the month.
        /// </summary>
        private static List<OutlookAppointment> Occurrences(int count)
        {
            var nz = CultureInfo.CreateSpecificCulture("en-NZ");
            return Enumerable.Range(0, count).Select(week => new OutlookAppointment
            {
                name = "Ann",
                start = Start.AddDays(7 * week).ToString(nz),
                end = Start.AddDays(7 * week).AddHours(1).ToString(nz)
            }).ToList();
        }

        [Fact]
        public void RecurringSeriesIsStoredUpdatedAndDeleted()
        {
            var logic = TestBackEnd.SignIn();
            var entryId = Guid.NewGuid().ToString("N");
            // The answer is the number of occurrences stored: 2 on insert, then 3 once the update
            // replaces the series.
            Assert.Equal("2", logic.InsertRecurringAppointments(entryId, "Ann", "1", "60", "021555123", "", "", true, false, false, Start, Start.AddHours(1), "1", "", "", "", entryId, Occurrences(2)));
            Assert.Equal("3", logic.UpdateRecurringAppointments(entryId, "Ann", "1", "60", "021555123", "", "", true, false, false, Start, Start.AddHours(1), "1", "", "", "", entryId, Occurrences(3)));

            // The occurrence is found whatever the machine's culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // en-US puts the month before the day, unlike the en-NZ strings in the occurrences, so
            // the delete must not depend on the thread's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            try
            {
                logic.DeleteRecurringSingleOccurence(entryId, Start);
            }
            finally
            {
                // The culture is restored in finally so a failed delete doesn't change it for
                // later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // With the 14 Dec occurrence gone, the reminder under the key now starts a week later,
            // on 21 Dec.
            Assert.Equal(Start.AddDays(7), Select(logic, entryId, Start).StartTime);

            Assert.Equal("true", logic.DeleteRecurringAppointment(entryId));
            Assert.Equal("false", logic.CheckAppointment(entryId, Start, false));
        }

        [Fact]
        public void LongCustomFieldComesBackWhole()
        {
            var logic = TestBackEnd.SignIn();
            var entryId = Guid.NewGuid().ToString("N");
            // A surrogate pair at chars 29999 and 30000, across the first chunk's end.
            var custom = new string('a', 29999) + "\U0001F600" + new string('b', 31000);
            logic.InsertRecurringAppointments(entryId, "Ann", "1", "60", "", "", "", true, false, false, Start, Start.AddHours(1), "1", custom, "", "", entryId, Occurrences(1));
            Assert.Equal(custom, Select(logic, entryId, Start).Custom1);
        }

        [Fact]
        public void RepliesSinceADateAndStatusUpdate()
        {
            var logic = TestBackEnd.SignIn();
            var entryId = Guid.NewGuid().ToString("N");
            TestBackEnd.Insert(logic, entryId, Start);
            // The reply is recorded straight on the server, as an SMS reply would be, before
            // `asked` is taken.
            Assert.True(TestBackEnd.Server.Reply(entryId, "Yes see you then"));
            var asked = DateTime.UtcNow;
            AppointmentReminder.Default.LastReplyUpdate = asked.AddDays(-1);

            // Asking from a minute before `asked` includes the reply. The call should also move
            // LastReplyUpdate forward from a day ago to about `asked`, with one second allowed for
            // rounding.
            var replies = JsonConvert.DeserializeObject<List<Appointment>>(logic.GetLastestReplies(asked.AddMinutes(-1)));
            Assert.Equal("Yes see you then", replies.Single(r => r.CustomerRef == entryId).ReturnedMessage);
            Assert.True(AppointmentReminder.Default.LastReplyUpdate >= asked.AddSeconds(-1));
            // Asking from a minute after `asked` leaves the reply out.
            Assert.DoesNotContain(JsonConvert.DeserializeObject<List<Appointment>>(logic.GetLastestReplies(asked.AddMinutes(1))), r => r.CustomerRef == entryId);

            // LastUpdated stays null until UpdateStatus is called for the reminder.
            Assert.Null(Select(logic, entryId, Start).LastUpdated);
            logic.UpdateStatus(entryId, Start);
            Assert.NotNull(Select(logic, entryId, Start).LastUpdated);
        }

        [Fact]
        public void ReplyResponseClassifiesAReply()
        {
            var logic = new BusinessLogic();
            // These examples show the rule: a plain yes confirms and a no asks to reschedule. Any
            // other text, including one that contains both "yes" and "no", is tagged as an SMS
            // reply. Each tag ends with a space.
            Assert.Equal("[CONFIRMED] ", logic.GetReplyResponse("Yes thanks"));
            Assert.Equal("[RESCHEDULE] ", logic.GetReplyResponse("No, can't come"));
            Assert.Equal("[SMSREPLY] ", logic.GetReplyResponse("Running late"));
            Assert.Equal("[SMSREPLY] ", logic.GetReplyResponse("yes no"));
        }

        [Fact]
        public void LogEntryWritesOnlyWhileDebugIsOn()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "TalveVex.log");
            // Unique markers make sure text from earlier runs, already in the log, can't satisfy
            // the asserts.
            var on = Guid.NewGuid().ToString("N");
            var off = Guid.NewGuid().ToString("N");
            AppointmentReminder.Default.Debug = true;
            Log.LogEntry(on);
            AppointmentReminder.Default.Debug = false;
            Log.LogEntry(off);
            string text;
            // FileShare.ReadWrite lets the test read the log even while another handle still has
            // it open for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains(on, text);
            Assert.DoesNotContain(off, text);
        }

        [Fact]
        public void DropdownNameFallsBackFromCellPhoneToEmailToHomePhoneToName()
        {
            // The name is followed by the first contact that isn't empty: cell phone, then email,
            // then home phone. An empty string and null are both skipped, and with none left the
            // name stands alone.
            var customer = new Customer { CustomerName = "Ann", CellPhone = "021555123", Email = "ann@example.com", HomePhone = "095551234" };
            Assert.Equal("Ann (021555123)", customer.DropdownName);
            customer.CellPhone = "";
            Assert.Equal("Ann (ann@example.com)", customer.DropdownName);
            customer.Email = null;
            Assert.Equal("Ann (095551234)", customer.DropdownName);
            customer.HomePhone = "";
            Assert.Equal("Ann", customer.DropdownName);
        }
    }
}
