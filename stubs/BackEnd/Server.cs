// Stand-in for the reminder back end, which can't be reached from here: an HTTP server on
// 127.0.0.1 serving /apioutlook/ with each endpoint that TalveVex.BusinessLogic posts to. The
// account it serves is read from account.json beside it; reminders live in memory, keyed by
// customerref. A line "reply <customerref> <text>" on standard input records an SMS reply.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalveVex;

namespace BackEnd
{
    public class Server
    {
        private static readonly CultureInfo NZ = CultureInfo.CreateSpecificCulture("en-NZ");
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject account;
        private readonly Dictionary<string, List<Appointment>> reminders = new Dictionary<string, List<Appointment>>();
        private int lastId;

        public Server(int port, string accountFile)
        {
            account = JObject.Parse(File.ReadAllText(accountFile));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/apioutlook/");
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new Server(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json"));
            server.Start();
            Console.WriteLine("Serving http://127.0.0.1:" + port + "/apioutlook/ (reply <customerref> <text> records a reply)");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, 3);
                if (words.Length == 3 && words[0] == "reply")
                {
                    Console.WriteLine(server.Reply(words[1], words[2]) ? "reply recorded" : "no reminder under " + words[1]);
                }
            }
            // Started with no input: serve until stopped.
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Handle(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Records an SMS reply on the reminder under customerRef, as the SMS provider would.
        /// </summary>
        public bool Reply(string customerRef, string text)
        {
            lock (reminders)
            {
                var reminder = Find(customerRef);
                if (reminder == null)
                {
                    return false;
                }
                reminder.ReturnedMessage = text;
                reminder.ReplyDateTime = DateTime.UtcNow;
                return true;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var status = 200;
            string answer;
            try
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                var endpoint = context.Request.Url.AbsolutePath.Substring("/apioutlook/".Length);
                var signedIn = form["username"] == (string)account["username"] && form["password"] == (string)account["password"];
                if (endpoint == "CheckUserNameAndPassword")
                {
                    answer = signedIn ? "true" : "false";
                }
                else if (!signedIn)
                {
                    status = 401;
                    answer = "Unknown user name or password";
                }
                else
                {
                    lock (reminders)
                    {
                        answer = Answer(endpoint, form, context.Request.QueryString);
                    }
                    if (answer == null)
                    {
                        status = 404;
                        answer = "No endpoint " + endpoint;
                    }
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = ex.Message;
            }
            var body = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string Answer(string endpoint, NameValueCollection form, NameValueCollection query)
        {
            var key = form["customerref"];
            var found = Find(key);
            switch (endpoint)
            {
                case "GetBusinessCountryCode":
                    return (string)account["countryCode"];
                case "GetScripts":
                    return account["scripts"].ToString(Formatting.None);
                case "GetSchedules":
                    return account["schedules"].ToString(Formatting.None);
                case "GetSendTimes":
                    return account["sendTimes"].ToString(Formatting.None);
                case "AddAppointment":
                    reminders[key] = new List<Appointment> { Fill(new Appointment { PK_AppointmentID = ++lastId }, form) };
                    return lastId.ToString();
                case "UpdateAppointment":
                    if (found == null)
                    {
                        goto case "AddAppointment";
                    }
                    return Fill(found, form).PK_AppointmentID.ToString();
                case "CheckAppointment":
                    return found != null ? "true" : "false";
                case "SelectAppointment":
                    return found != null ? JsonConvert.SerializeObject(found) : "";
                case "DeleteAppointment":
                case "DeleteAppointmentRecurring":
                    return reminders.Remove(key) ? "true" : "false";
                case "AddRecurringAppointment":
                case "UpdateRecurringAppointment":
                    reminders[key] = JsonConvert.DeserializeObject<List<OutlookAppointment>>(form["appointments"]).Select(occurrence =>
                    {
                        var reminder = Fill(new Appointment { PK_AppointmentID = ++lastId }, form);
                        reminder.StartTime = DateTime.Parse(occurrence.start, NZ);
                        reminder.EndTime = DateTime.Parse(occurrence.end, NZ);
                        return reminder;
                    }).ToList();
                    return reminders[key].Count.ToString();
                case "DeleteSingleOccurence":
                    var start = DateTime.Parse(form["start"], NZ);
                    return (reminders.ContainsKey(key) ? reminders[key].RemoveAll(a => a.StartTime == start) : 0).ToString();
                case "GetReplies":
                    var since = DateTime.Parse(query["LastUpdate"]);
                    return JsonConvert.SerializeObject(reminders.Values.SelectMany(r => r).Where(a => a.ReplyDateTime > since));
                case "UpdateStatusByAppointmentID":
                    var updated = Find(form["pkappointmentmentid"]);
                    if (updated != null)
                    {
                        updated.LastUpdated = DateTime.UtcNow.ToString("o");
                    }
                    return updated != null ? "true" : "false";
                default:
                    return null;
            }
        }

        private Appointment Find(string key)
        {
            return key != null && reminders.ContainsKey(key) ? reminders[key].FirstOrDefault() : null;
        }

        private static Appointment Fill(Appointment reminder, NameValueCollection form)
        {
            reminder.CustomerRef = form["customerref"];
            reminder.ClientName = form["name"];
            reminder.FK_ScriptID = int.Parse(form["script"]);
            reminder.MinutesBeforeHand = int.Parse(form["when"]);
            reminder.CellPhone = form["cellphone"];
            reminder.HomePhone = form["home"];
            reminder.Email = form["email"];
            reminder.SendSMS = bool.Parse(form["sendsms"]);
            reminder.SendPhoneCall = bool.Parse(form["sendhome"]);
            reminder.SendEmail = bool.Parse(form["sendemail"]);
            reminder.StartTime = DateTime.Parse(form["start"], NZ);
            reminder.EndTime = DateTime.Parse(form["end"], NZ);
            reminder.FK_ScheduleID = int.Parse(form["schedule"]);
            reminder.Custom1 = form["custom1"];
            reminder.Custom2 = form["custom2"];
            reminder.Custom3 = form["custom3"];
            return reminder;
        }
    }
}
