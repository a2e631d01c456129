/*
 * Signs in with the user name and password from the command line, prints the account's country
 * code and its script, schedule and send-time lists, then stores one reminder and prints it as the
 * back end returns it. Every value comes from args by position, so all seven arguments must be
 * given.
 */
using System;
using System.Globalization;
using TalveVex;

namespace TalveVexExample
{
    /// <summary>
    /// Signs in to the back end, prints the account's lists and adds a one-hour reminder.
    /// Usage: TalveVexExample.exe SERVER_URL USER PASSWORD ENTRY_ID NAME CELL_PHONE START
    /// (START as an ISO date, such as 2026-12-14T09:00).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var logic = new BusinessLogic();
            // The server URL is set before any call, because the sign-in check goes to the server
            // it names; the tests show an unreachable URL makes that check return null.
            AppointmentReminder.Default.ServerUrl = args[0];
            var signIn = logic.CheckUserNameAndPasword(args[1], args[2]);
            Console.WriteLine("Sign-in check: " + signIn);
            // Only the exact answer "true" goes on. "false", or null when the server can't be
            // reached, ends the run with exit code 1.
            if (signIn != "true")
            {
                return 1;
            }
            AppointmentReminder.Default.UserName = args[1];
            AppointmentReminder.Default.Password = args[2];
            logic.UpdateCountryCode(args[1], args[2]);
            Console.WriteLine("Country code: " + AppointmentReminder.Default.CountryCode);

            foreach (var script in BusinessLogic.Scripts)
            {
                Console.WriteLine("Script " + script.Pk_ScriptID + ": " + script.Name);
            }
            foreach (var schedule in BusinessLogic.Schedules)
            {
                Console.WriteLine("Schedule " + schedule.PK_ScheduleID + ": " + schedule.Description);
            }
            foreach (var sendTime in BusinessLogic.SendTimes)
            {
                Console.WriteLine("Send time " + sendTime.minutes + ": " + sendTime.name);
            }

            var start = DateTime.Parse(args[6], CultureInfo.InvariantCulture);
            // Takes the first script, send time and schedule from the lists printed above, so each
            // list needs at least one entry. The reminder runs from START to one hour later, and
            // the entry ID is passed again as the last string argument.
            var id = logic.InsertAppointment(args[3], args[4], BusinessLogic.Scripts[0].Pk_ScriptID.ToString(), BusinessLogic.SendTimes[0].minutes, args[5], "", "", true, false, false, start, start.AddHours(1), BusinessLogic.Schedules[0].PK_ScheduleID.ToString(), "", "", "", args[3], false);
            Console.WriteLine("Added reminder " + id);
            // With the last argument false, the reminder is looked up by entry ID alone.
            Console.WriteLine("Stored: " + logic.SelectAppointment(args[3], start, false));
            return 0;
        }
    }
}
