/*
 * Talks to the reminder back end over HTTP form POSTs for an appointment client. It covers account
 * checks, adding, updating, checking, selecting and deleting appointments, status updates, and
 * lookups of scripts, schedules, send times and SMS replies. Each call builds a form body that
 * starts with a user name and password, posts it to ServerUrl plus an endpoint name, and reads the
 * whole reply as text. The V2 fetchers parse JSON replies into lists and store them in a shared
 * process-wide memory cache; the static properties fill that cache on first read and ClearCache
 * empties it. When single mode is on, appointment keys get a date-time suffix, and every call that
 * looks up the same record must build the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Runtime.Caching;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace TalveVex
{
    /// <summary>
    /// Holds no instance state of its own: instance methods read AppointmentReminder.Default and
    /// share only the static cache, so separate instances see the same data.
    /// </summary>
    public class BusinessLogic
    {
        /// <summary>
        /// Shared by Scripts, Schedules and SendTimes under the keys scripts, schedules and
        /// sendtimes. Entries are set through the indexer with no expiry policy, so they stay until
        /// ClearCache removes them or the cache itself evicts them.
        /// </summary>
        public static ObjectCache scriptcache = MemoryCache.Default;
        /// <summary>
        /// The back end's address, from the ServerUrl setting.
        /// </summary>
        private static string URL
        {
            // Endpoint names are appended directly, as in URL + "GetScripts", so the setting must
            // end with the path separator for requests to reach the right address.
            get { return AppointmentReminder.Default.ServerUrl; }
        }
        /// <summary>
        /// Sent with the appointment calls with its dots removed, so "1.1.72" goes out as "1172".
        /// </summary>
        public const string Version = "1.1.72";

        public static List<Script> Scripts
        {
            get
            {
                // A failed fetch leaves the key unset, so this returns null and the next read
                // tries the server again. A successful fetch of an empty array caches an empty
                // list, which stops further fetches.
                if (scriptcache["scripts"] == null)
                {
                    BusinessLogic.GetScriptsV2();
                }
                return scriptcache["scripts"] as List<Script>;
            }
        }

        public static List<Schedule> Schedules
        {
            get
            {
                // Same lazy fill as Scripts, through GetSchedulesV2; null means the last fetch
                // failed.
                if (scriptcache["schedules"] == null)
                {
                    BusinessLogic.GetSchedulesV2();
                }
                return scriptcache["schedules"] as List<Schedule>;
            }
        }

        public static List<SendTime> SendTimes
        {
            get
            {
                // Same lazy fill as Scripts, through GetSendTimesV2; null means the last fetch
                // failed.
                if (scriptcache["sendtimes"] == null)
                {
                    BusinessLogic.GetSendTimesV2();
                }
                return scriptcache["sendtimes"] as List<SendTime>;
            }
        }

        /// <summary>
        /// The cached lists carry no user or server with them, so after those settings change the
        /// old lists stay until this runs and the next property read refetches.
        /// </summary>
        public static void ClearCache()
        {
            scriptcache.Remove("scripts");
            scriptcache.Remove("schedules");
            scriptcache.Remove("sendtimes");
        }

        /// <summary>
        /// Masks the password value in a form body before it is logged. The match runs up to the
        /// next '&amp;'. Because FormEncode escapes any '&amp;' inside a value as %26, the match
        /// stops at the real field boundary, so "username=a&amp;password=x%26y&amp;name=b" becomes
        /// "username=a&amp;password=****&amp;name=b".
        /// </summary>
        private static string HidePassword(string postData)
        {
            return Regex.Replace(postData, "password=[^&]*", "password=****");
        }

        /// <summary>
        /// Percent-escapes a form value in chunks of at most 30000 chars, so a long value such as
        /// the serialized recurring list is escaped piece by piece. The pieces join to the same
        /// text that escaping the whole value would give. A null value becomes an empty string, so
        /// the field is still sent, just empty.
        /// </summary>
        private static string FormEncode(string value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            StringBuilder encoded = new StringBuilder();
            int index = 0;
            while (index < value.Length)
            {
                // Takes the next chunk; the last chunk is whatever remains.
                int length = Math.Min(30000, value.Length - index);
                // If the chunk would end on the first half of a surrogate pair, it is shortened by
                // one so the pair is escaped as one character. Example: with 30001 chars and a
                // high surrogate at index 29999, the first chunk holds 29999 chars and the second
                // starts with the full pair. The final chunk skips this check because nothing
                // follows it.
                if (index + length < value.Length && Char.IsHighSurrogate(value[index + length - 1]))
                {
                    length--;
                }
                // Uri.EscapeDataString keeps only unreserved ASCII as it is, so a space becomes
                // %20 rather than +, and non-ASCII text is sent as escaped UTF-8 bytes.
                encoded.Append(Uri.EscapeDataString(value.Substring(index, length)));
                index += length;
            }
            return encoded.ToString();
        }

        /// <summary>
        /// Fetches the account's country code with the given credentials and saves the reply text,
        /// exactly as it comes, as the code, together with Active = true. Settings are written only
        /// after a reply has been read; on any failure the error is logged and nothing in settings
        /// changes.
        /// </summary>
        public void UpdateCountryCode(string userName, string password)
        {
            try
            {
                Log.LogEntry("CheckUserNameAndPasword Error:" + userName);
                StringBuilder postData = new StringBuilder();
                // Both values are escaped, so an '&' or '=' in a password can't split the body
                // into extra fields.
                postData.Append("username=" + FormEncode(userName));
                postData.Append("&password=" + FormEncode(password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetBusinessCountryCode");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // The body must be written and the stream closed before GetResponse, which
                // completes the request and waits for the reply.
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                // GetResponse throws for HTTP error statuses, so those land in the catch along
                // with network failures.
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                Log.LogEntry("Get Business Details:" + response);
                AppointmentReminder.Default.CountryCode = response;
                AppointmentReminder.Default.Active = true;
                AppointmentReminder.Default.Save();
            }
            catch (Exception ex)
            {
                Log.LogEntry("CheckUserNameAndPasword Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Posts the given credentials rather than the saved ones, so it can check a login that
        /// isn't stored yet. Returns the reply text unchanged and leaves its meaning to the caller,
        /// or returns null when the request or the read fails.
        /// </summary>
        public string CheckUserNameAndPasword(string userName, string password)
        {
            try
            {
                Log.LogEntry("CheckUserNameAndPasword Error:" + userName);
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(userName));
                postData.Append("&password=" + FormEncode(password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "CheckUserNameAndPassword");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                Log.LogEntry("CheckUserNameAndPasword Response:" + response);
                return response;
            }
            catch (Exception ex)
            {
                Log.LogEntry("CheckUserNameAndPasword Error:" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Fetches schedules and caches them under "schedules" for the Schedules property. The
        /// reply must be a JSON array of objects that each have PK_ScheduleID and Description. A
        /// missing field or a non-numeric ID throws, the catch then leaves the cache as it was, and
        /// one bad item drops the whole list.
        /// </summary>
        public static void GetSchedulesV2()
        {
            Log.LogEntry("Start Get Schedules V2");
            try
            {
                StringBuilder postData = new StringBuilder();
                // Credentials come from saved settings; a null setting goes out as an empty value.
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetSchedules");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                //Parse Json
                JArray o = JsonConvert.DeserializeObject<JArray>(response);
                List<Schedule> schedules = new List<Schedule>();
                foreach (JToken item in o)
                {
                    Schedule s = new Schedule();
                    // Parsed from the token's text, so both 5 and "5" give 5.
                    s.PK_ScheduleID = Convert.ToInt32(item["PK_ScheduleID"].ToString());
                    s.Description = item["Description"].ToString();
                    schedules.Add(s);
                }
                // Only a fully parsed list is stored; any earlier exception skips this assignment.
                scriptcache["schedules"] = schedules;
                Log.LogEntry("Scripts:" + response);

            }
            catch (Exception ex)
            {
                Log.LogEntry("Get Scripts Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Same flow as GetSchedulesV2 for send times, cached under "sendtimes". Both name and
        /// minutes are kept as text, so a numeric minutes value of 30 is stored as "30". A missing
        /// field aborts the whole list.
        /// </summary>
        public static void GetSendTimesV2()
        {
            Log.LogEntry("Start Get Send Times V2");
            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetSendTimes");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                //Parse Json
                JArray o = JsonConvert.DeserializeObject<JArray>(response);
                List<SendTime> sendTimes = new List<SendTime>();
                foreach (JToken item in o)
                {
                    SendTime s = new SendTime();
                    s.name = item["name"].ToString();
                    s.minutes = item["minutes"].ToString();
                    sendTimes.Add(s);
                }
                scriptcache["sendtimes"] = sendTimes;
                Log.LogEntry("Scripts:" + response);

            }
            catch (Exception ex)
            {
                Log.LogEntry("Get Scripts Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Fetches scripts and caches them under "scripts". Each item needs every field read below.
        /// For a missing key the indexer returns null, the ToString call then throws, and the catch
        /// leaves the cache unchanged.
        /// </summary>
        public static void GetScriptsV2()
        {
            Log.LogEntry("Start Get Scripts");
            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetScripts");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                //Parse Json
                JArray o = JsonConvert.DeserializeObject<JArray>(response);
                List<Script> scripts = new List<Script>();
                foreach(JToken item in o)
                {
                    Script s = new Script();
                    // A JSON null or a blank value reads as an empty string here and gives false.
                    // Otherwise Convert.ToBoolean takes the token itself, and any value it can't
                    // read as a boolean throws, which drops the whole list.
                    if(!String.IsNullOrWhiteSpace(item["Custom1Enabled"].ToString()))
                    {
                        s.Custom1Enabled = Convert.ToBoolean(item["Custom1Enabled"]);
                    }
                    else
                    {
                        s.Custom1Enabled = false;
                    }
                    // The same null-or-blank-means-false rule applies to each of the remaining
                    // five flags.
                    if (!String.IsNullOrWhiteSpace(item["Custom2Enabled"].ToString()))
                    {
                        s.Custom2Enabled = Convert.ToBoolean(item["Custom2Enabled"]);
                    }
                    else
                    {
                        s.Custom2Enabled = false;
                    }
                    if (!String.IsNullOrWhiteSpace(item["Custom3Enabled"].ToString()))
                    {
                        s.Custom3Enabled = Convert.ToBoolean(item["Custom3Enabled"]);
                    }
                    else
                    {
                        s.Custom3Enabled = false;
                    }
                    if (!String.IsNullOrWhiteSpace(item["Custom1Required"].ToString()))
                    {
                        s.Custom1Required = Convert.ToBoolean(item["Custom1Required"]);
                    }
                    else
                    {
                        s.Custom1Required = false;
                    }
                    if (!String.IsNullOrWhiteSpace(item["Custom2Required"].ToString()))
                    {
                        s.Custom2Required = Convert.ToBoolean(item["Custom2Required"]);
                    }
                    else
                    {
                        s.Custom2Required = false;
                    }
                    if (!String.IsNullOrWhiteSpace(item["Custom3Required"].ToString()))
                    {
                        s.Custom3Required = Convert.ToBoolean(item["Custom3Required"]);
                    }
                    else
                    {
                        s.Custom3Required = false;
                    }
                    // Names are copied as text, so a JSON null becomes an empty string rather than
                    // null.
                    s.Custom1Name = item["Custom1Name"].ToString();
                    s.Custom2Name = item["Custom2Name"].ToString();
                    s.Custom3Name = item["Custom3Name"].ToString();
                    s.Name = item["Name"].ToString();
                    // The JSON key is PK_ScriptID while the property is Pk_ScriptID; a non-numeric
                    // ID throws and the list is dropped.
                    s.Pk_ScriptID = Convert.ToInt32(item["PK_ScriptID"].ToString());
                    scripts.Add(s);
                }
                // Replaces any cached list in a single assignment, so readers see either the old
                // list or the whole new one.
                scriptcache["scripts"] = scripts;
                Log.LogEntry("Scripts:" + response);


            }
            catch (Exception ex)
            {
                Log.LogEntry("Get Scripts Error:" + ex.ToString());
            }

        }
        /// <summary>
        /// Sends the same request as GetScriptsV2 but returns the raw reply text and caches
        /// nothing.
        /// </summary>
        public string GetScripts()
        {
            Log.LogEntry("Start Get Scripts");

            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetScripts");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                //Parse Json
                JArray o = JsonConvert.DeserializeObject<JArray>(response);
                // The parse just above serves only as a check: text that isn't a JSON array
                // throws, and the method then returns null instead of the text.
                Log.LogEntry("Scripts:" + response);
                
                return response;

            }
            catch (Exception ex)
            {
                Log.LogEntry("Get Scripts Error:" + ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// Adds one appointment and returns the server's reply text. When anything fails it logs
        /// the error, shows an error box and returns null. Name is cut down to ASCII letters,
        /// digits and spaces, so "O'Brien-Smith" goes out as "OBrienSmith". EntryID is sent as
        /// customerref and EntryId as outlookentryid, both as given unless the single-mode suffix
        /// applies.
        /// </summary>
        public string InsertAppointment(string EntryID, string Name, string Script, string When, string CellPhone, string Home, string Email, bool SendSMS, bool SendHome, bool SendEmail, DateTime Start, DateTime End, string Schedule, string Custom1, string Custom2, string Custom3, string EntryId, bool Single)
        {
            try
            {
                Log.LogEntry("Start Insert Appointment");
                Regex rgx = new Regex("[^a-zA-Z0-9 ]");
                Name = rgx.Replace(Name, "");
                //If it's single we need to add a single string.
                if (AppointmentReminder.Default.Single & Single)
                {
                    // The suffix needs both the saved setting and the caller's flag.
                    // CheckAppointment, SelectAppointment and DeleteAppointment must later build
                    // this same key to find the record.
                    EntryID = GetEntryPlusDateTime(EntryID, Start);
                    EntryId = GetEntryPlusDateTime(EntryId, Start);
                }
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                postData.Append("&name=" + FormEncode(Name));
                postData.Append("&script=" + FormEncode(Script));
                postData.Append("&when=" + FormEncode(When));
                postData.Append("&cellphone=" + FormEncode(CellPhone));
                postData.Append("&home=" + FormEncode(Home));
                postData.Append("&email=" + FormEncode(Email));
                // Booleans go out as the text bool.ToString gives, True or False.
                postData.Append("&sendsms=" + SendSMS.ToString());
                postData.Append("&sendhome=" + SendHome.ToString());
                postData.Append("&sendemail=" + SendEmail.ToString());
                // The en-NZ culture puts the day before the month in a fixed layout, so the server
                // receives the same date format whatever the client machine's culture is.
                postData.Append("&start=" + FormEncode(Start.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
                postData.Append("&end=" + FormEncode(End.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
                postData.Append("&schedule=" + FormEncode(Schedule));
                postData.Append("&custom1=" + FormEncode(Custom1));
                postData.Append("&custom2=" + FormEncode(Custom2));
                postData.Append("&custom3=" + FormEncode(Custom3));
                postData.Append("&outlookentryid=" + FormEncode(EntryId));
                postData.Append("&version=" + Version.Replace(".", ""));

                // The log gets the body with the password masked; the request itself carries the
                // real password.
                Log.LogEntry("Post Data: " + HidePassword(postData.ToString()));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "AddAppointment");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                // An empty reply is returned as an empty string, not null, so callers can tell it
                // apart from a failure.
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Insert Appointment Response: " + response);
                }
                else
                {
                    Log.LogEntry("Insert Appointment Response: No Return Response From Server");
                }
                return response;
            }
            catch (Exception ex)
            {
                // The message box runs on the calling thread and waits for the user, so this path
                // blocks until the box is closed.
                Log.LogEntry("Couldn't Add Appointment" + ex.ToString());
                MessageBox.Show("Error Adding Appointment - " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Updates one appointment and returns the reply text, or logs the error, shows an error
        /// box and returns null. It sends the same fields as InsertAppointment except
        /// outlookentryid. In single mode the record's key moves with the start time.
        /// </summary>
        public string UpdateAppointment(string EntryID, string Name, string Script, string When, string CellPhone, string Home, string Email, bool SendSMS, bool SendHome, bool SendEmail, DateTime Start, DateTime End, string Schedule, string Custom1, string Custom2, string Custom3, DateTime OldStart, bool Single)
        {
            Log.LogEntry("Start Update Appointment");
            try
            {
                Regex rgx = new Regex("[^a-zA-Z0-9 ]");
                Name = rgx.Replace(Name, "");
                // If start times are different we delete that exisitng and it will add a new one later.
                if (AppointmentReminder.Default.Single && Single)
                {
                    // DeleteAppointment receives the unsuffixed EntryID and adds the OldStart
                    // suffix itself. That is why this runs before EntryID is reassigned below;
                    // after the reassignment the update goes out under the key for the new Start.
                    if (Start != OldStart)
                    {
                        DeleteAppointment(EntryID, OldStart, Single);
                    }
                    // When Start equals OldStart, no delete happens and this yields the same key
                    // as before.
                    EntryID = GetEntryPlusDateTime(EntryID, Start);
                }
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                postData.Append("&name=" + FormEncode(Name));
                postData.Append("&script=" + FormEncode(Script));
                postData.Append("&when=" + FormEncode(When));
                postData.Append("&cellphone=" + FormEncode(CellPhone));
                postData.Append("&home=" + FormEncode(Home));
                postData.Append("&email=" + FormEncode(Email));
                postData.Append("&sendsms=" + SendSMS.ToString());
                postData.Append("&sendhome=" + SendHome.ToString());
                postData.Append("&sendemail=" + SendEmail.ToString());
                // This is the new start; OldStart is used only to find the record to delete.
                postData.Append("&start=" + FormEncode(Start.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
                postData.Append("&end=" + FormEncode(End.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
                postData.Append("&schedule=" + FormEncode(Schedule));
                postData.Append("&custom1=" + FormEncode(Custom1));
                postData.Append("&custom2=" + FormEncode(Custom2));
                postData.Append("&custom3=" + FormEncode(Custom3));
                postData.Append("&version=" + Version.Replace(".", ""));


                Log.LogEntry("Post Data: " + HidePassword(postData.ToString()));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "UpdateAppointment");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Update Appointment Response: " + response);
                }
                else
                {
                    Log.LogEntry("Update Appointment Response: No Return Response From Server");
                }
                return response;
            }
            catch (Exception ex)
            {
                Log.LogEntry("Couldn't Edit Appointment" + ex.ToString());
                MessageBox.Show("Error Editing Appointment - " + ex.ToString());
                return null;
            }            
        }

        /// <summary>
        /// Builds the single-mode key from the ID, a dash, and then the short date and short time
        /// with spaces removed, so a short time of "2:30 PM" adds "2:30PM". Both parts use the
        /// current culture, so the same ID and start give the same key only when every call runs
        /// under the same culture settings.
        /// </summary>
        private string GetEntryPlusDateTime(string EntryId, DateTime Date)
        {
            return EntryId + "-" + Date.ToShortDateString().Replace(" ", "") + Date.ToShortTimeString().Replace(" ", "");
        }

        /// <summary>
        /// Asks the server about one record by its key and returns the reply text. The key gets the
        /// suffix only when both the setting and the Single argument are true, the same rule
        /// InsertAppointment uses. Any exception returns null with nothing logged.
        /// </summary>
        public string CheckAppointment(string EntryID, DateTime Start, bool Single)
        {
            try
            {
                if (AppointmentReminder.Default.Single && Single)
                {
                    EntryID = GetEntryPlusDateTime(EntryID, Start);
                }
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                // Besides the credentials, only the key is sent.
                Log.LogEntry("Post Data: " + HidePassword(postData.ToString()));

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "CheckAppointment");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Check Appointment Response: " + response);
                }
                else
                {
                    Log.LogEntry("Check Appointment Response: No Return Response From Server");
                }
                return response;
            }
            catch
            {
                return null;
            }
        }
        public string GetReplyResponse(string msg)
        {
            // Classifies a client SMS reply by keyword. A reply with "1" or "yes" counts as a
            // confirmation unless it also has "9" or "no"; a reply with words of both kinds, such
            // as "yes no", or with none of them is tagged [SMSREPLY]. The checks are substring
            // matches, so "know" also counts as "no" and "10" counts as "1".
            if(((msg.ToLower().Contains("1") || msg.ToLower().Contains("yes")) && (!(msg.ToLower().Contains("9") || msg.ToLower().Contains("no")))))
            {
                return "[CONFIRMED] ";
            }
            else if (((msg.ToLower().Contains("9") || msg.ToLower().Contains("no")) && (!(msg.ToLower().Contains("1") || msg.ToLower().Contains("yes")))))
            {
                return "[RESCHEDULE] ";
            }
            else
            {
                return "[SMSREPLY] ";
            }            
        }
        /// <summary>
        /// Deletes one record by its key and returns the reply text, or logs the error and returns
        /// null on failure. The same key goes in both customerref and outlookentryid. In single
        /// mode the key carries the Start suffix, so callers must pass the start the record was
        /// added with.
        /// </summary>
        public string DeleteAppointment(string EntryID, DateTime Start, bool Single)
        {
            Log.LogEntry("Delete Appointment REST: " + EntryID);
            if (AppointmentReminder.Default.Single && Single)
            {
                EntryID = GetEntryPlusDateTime(EntryID, Start);
            }
            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                postData.Append("&outlookentryid=" + FormEncode(EntryID));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "DeleteAppointment");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Delete Appointment Response: " + response);
                }
                else
                {
                    Log.LogEntry("Delete Appointment Response: No Return Response From Server");
                }
                return response;
            }
            catch(Exception ex)
            {
                Log.LogEntry("Delete Appointment Exception: " + ex.ToString());
                return null;
            }
            
        }

        /// <summary>
        /// Raw-text version of GetSchedulesV2: it sends the same request but does no parsing and no
        /// caching.
        /// </summary>
        public string GetSchedules()
        {
            Log.LogEntry("Start Get Schedules");

            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetSchedules");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                Log.LogEntry("Schedules Response: " + response);
                return response;

            }
            catch (Exception ex)
            {
                Log.LogEntry("Schedules Error: " + ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Fetches SMS replies since the given time, or since now in UTC when no time is given, and
        /// returns the reply text or null. The time goes into the query string in the current
        /// culture's default DateTime text, while the credentials go in the body.
        /// </summary>
        public string GetLastestReplies(DateTime? dateTime)
        {
            try
            {
                Log.LogEntry("Start Find SMS Replies");
                if (!dateTime.HasValue)
                {
                    dateTime = DateTime.UtcNow;
                }

                try
                {
                    StringBuilder postData = new StringBuilder();
                    postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                    postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetReplies?LastUpdate=" + dateTime);
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                    streamWriter.Write(postData.ToString());
                    streamWriter.Close();
                    WebResponse webResponse = webRequest.GetResponse();
                    string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                    webResponse.Close();
                    Log.LogEntry("SMS Replies:" + response);
                    // The last-update time is set to now and saved only after a reply has been
                    // read, so a failed fetch leaves the earlier saved value in place.
                    AppointmentReminder.Default.LastReplyUpdate = DateTime.UtcNow;
                    AppointmentReminder.Default.Save();
                    return response;
                }
                catch (Exception ex)
                {
                    Log.LogEntry("Get SMS Replies Error:" + ex.ToString());
                    return null;
                }
            }
            catch { return null;}

        }

        /// <summary>
        /// Sends a status update for one record and discards the reply. Unlike the other keyed
        /// calls it has no Single argument, so the Start suffix is added whenever the setting is
        /// on. The key travels in the pkappointmentmentid field, and failures are only logged.
        /// </summary>
        public void UpdateStatus(string customerReference, DateTime Start)
        {
            try
            {
                if (AppointmentReminder.Default.Single)
                {
                    customerReference = GetEntryPlusDateTime(customerReference, Start);
                }
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&pkappointmentmentid=" + FormEncode(customerReference));
                Log.LogEntry("Post Data: " + HidePassword(postData.ToString()));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "UpdateStatusByAppointmentID");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Update Status Response: " + response);
                }
                else
                {
                    Log.LogEntry("Update Status Response: No Return Response From Server");
                }
            }
            catch (Exception ex)
            {
                Log.LogEntry("UpdateStatus Error: " + ex.ToString());
            }  
            
        }

        /// <summary>
        /// Adds a recurring series. It sends the same fields as InsertAppointment plus the
        /// occurrences, serialized to JSON, in the appointments field. There is no try block, so
        /// network and HTTP errors reach the caller as exceptions. No single-mode suffix is
        /// applied.
        /// </summary>
        public string InsertRecurringAppointments(string EntryID, string Name, string Script, string When, string CellPhone, string Home, string Email, bool SendSMS, bool SendHome, bool SendEmail, DateTime Start, DateTime End, string Schedule, string Custom1, string Custom2, string Custom3, string EntryId, List<OutlookAppointment> appointments)
        {
            Log.LogEntry("Starting Insert Recurrring Appointments");
            // A null list serializes to the text null and an empty list to [].
            string AppointmentInfo = JsonConvert.SerializeObject(appointments);

            Regex rgx = new Regex("[^a-zA-Z0-9 ]");
            Name = rgx.Replace(Name, "");
            StringBuilder postData = new StringBuilder();
            postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
            postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
            postData.Append("&customerref=" + FormEncode(EntryID));
            postData.Append("&name=" + FormEncode(Name));
            postData.Append("&script=" + FormEncode(Script));
            postData.Append("&when=" + FormEncode(When));
            postData.Append("&cellphone=" + FormEncode(CellPhone));
            postData.Append("&home=" + FormEncode(Home));
            postData.Append("&email=" + FormEncode(Email));
            postData.Append("&sendsms=" + SendSMS.ToString());
            postData.Append("&sendhome=" + SendHome.ToString());
            postData.Append("&sendemail=" + SendEmail.ToString());
            postData.Append("&start=" + FormEncode(Start.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
            postData.Append("&end=" + FormEncode(End.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
            postData.Append("&schedule=" + FormEncode(Schedule));
            postData.Append("&custom1=" + FormEncode(Custom1));
            postData.Append("&custom2=" + FormEncode(Custom2));
            postData.Append("&custom3=" + FormEncode(Custom3));
            postData.Append("&outlookentryid=" + FormEncode(EntryId));
            // This JSON can be long; FormEncode handles that by escaping it in chunks.
            postData.Append("&appointments=" + FormEncode(AppointmentInfo));
            postData.Append("&version=" + Version.Replace(".", ""));

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "AddRecurringAppointment");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
            // Writes the builder's text, the same body that calling ToString would produce.
            streamWriter.Write(postData);
            streamWriter.Close();
            WebResponse webResponse = webRequest.GetResponse();
            string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
            webResponse.Close();
            if (!String.IsNullOrEmpty(response))
            {
                Log.LogEntry("Insert Recurring Appointments Response: " + response);
            }
            else
            {
                Log.LogEntry("Insert Recurring Appointments Response: No Return Response From Server");
            }
            return response;
        }

        /// <summary>
        /// Sends the same body as InsertRecurringAppointments to UpdateRecurringAppointment. Like
        /// that method it has no try block, so failures throw to the caller, and no suffix is
        /// applied.
        /// </summary>
        public string UpdateRecurringAppointments(string EntryID, string Name, string Script, string When, string CellPhone, string Home, string Email, bool SendSMS, bool SendHome, bool SendEmail, DateTime Start, DateTime End, string Schedule, string Custom1, string Custom2, string Custom3, string EntryId, List<OutlookAppointment> appointments)
        {
            Log.LogEntry("Starting Update Recurrring Appointments");
            string AppointmentInfo = JsonConvert.SerializeObject(appointments);
            Regex rgx = new Regex("[^a-zA-Z0-9 ]");
            Name = rgx.Replace(Name, "");
            StringBuilder postData = new StringBuilder();
            postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
            postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
            postData.Append("&customerref=" + FormEncode(EntryID));
            postData.Append("&name=" + FormEncode(Name));
            postData.Append("&script=" + FormEncode(Script));
            postData.Append("&when=" + FormEncode(When));
            postData.Append("&cellphone=" + FormEncode(CellPhone));
            postData.Append("&home=" + FormEncode(Home));
            postData.Append("&email=" + FormEncode(Email));
            postData.Append("&sendsms=" + SendSMS.ToString());
            postData.Append("&sendhome=" + SendHome.ToString());
            postData.Append("&sendemail=" + SendEmail.ToString());
            postData.Append("&start=" + FormEncode(Start.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
            postData.Append("&end=" + FormEncode(End.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
            postData.Append("&schedule=" + FormEncode(Schedule));
            postData.Append("&custom1=" + FormEncode(Custom1));
            postData.Append("&custom2=" + FormEncode(Custom2));
            postData.Append("&custom3=" + FormEncode(Custom3));
            postData.Append("&outlookentryid=" + FormEncode(EntryId));
            postData.Append("&appointments=" + FormEncode(AppointmentInfo));
            postData.Append("&version=" + Version.Replace(".", ""));

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "UpdateRecurringAppointment");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
            streamWriter.Write(postData);
            streamWriter.Close();
            WebResponse webResponse = webRequest.GetResponse();
            string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
            webResponse.Close();
            if (!String.IsNullOrEmpty(response))
            {
                Log.LogEntry("Response: " + response);
            }
            else
            {
                Log.LogEntry("Response: No Return Response From Server");
            }
            return response;


        }

        /// <summary>
        /// Deletes a whole series by its plain ID, with no date suffix whatever the single setting.
        /// Returns the reply text, or logs the error and returns null on failure.
        /// </summary>
        public string DeleteRecurringAppointment(string EntryID)
        {
            Log.LogEntry("Delete Recurring Appointment REST: " + EntryID);

            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                postData.Append("&outlookentryid=" + FormEncode(EntryID));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "DeleteAppointmentRecurring");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Delete Appointment Response:: " + response);
                }
                else
                {
                    Log.LogEntry("Delete Appointment Response:: No Return Response From Server");
                }
                return response;
            }
            catch (Exception ex)
            {
                Log.LogEntry("Delete Appointment Exception: " + ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// The start goes out in the en-NZ layout that the insert calls use, so the back end can
        /// match the occurrence.
        /// </summary>
        public void DeleteRecurringSingleOccurence(string EntryID, DateTime dateTime)
        {
            // Returns nothing: the reply is only logged, and failures are logged and swallowed, so
            // callers can't tell whether the occurrence was removed.
            Log.LogEntry("Delete Recurring Appointment REST: " + EntryID);

            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                postData.Append("&start=" + FormEncode(dateTime.ToString(CultureInfo.CreateSpecificCulture("en-NZ"))));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "DeleteSingleOccurence");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Delete Single Occurence Appointment Response:: " + response);
                }
                else
                {
                    Log.LogEntry("Delete Single Occurence Response:: No Return Response From Server");
                }
               
            }
            catch (Exception ex)
            {
                Log.LogEntry("Delete Single Occurence Exception: " + ex.ToString());
            }

        }

        
        /// <summary>
        /// Raw-text version of GetSendTimesV2: it sends the same request but does no parsing and no
        /// caching.
        /// </summary>
        public string GetSendTimes()
        {
            Log.LogEntry("Start Get Send Times");

            try
            {
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "GetSendTimes");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                Log.LogEntry("Send Time Response: " + response);
                return response;
            }
            catch (Exception ex)
            {
                Log.LogEntry("Send Time Error: " + ex.ToString());
                return null;
            }
            
        }

        /// <summary>
        /// Uses the same key rules and body as CheckAppointment but posts to SelectAppointment.
        /// Returns the reply text, or null with nothing logged on failure.
        /// </summary>
        public string SelectAppointment(string EntryID, DateTime Start, bool Single)
        {
            try
            {
                if (AppointmentReminder.Default.Single && Single)
                {
                    EntryID = GetEntryPlusDateTime(EntryID, Start);
                }
                StringBuilder postData = new StringBuilder();
                postData.Append("username=" + FormEncode(AppointmentReminder.Default.UserName));
                postData.Append("&password=" + FormEncode(AppointmentReminder.Default.Password));
                postData.Append("&customerref=" + FormEncode(EntryID));
                Log.LogEntry("Post Data: " + HidePassword(postData.ToString()));

                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(URL + "SelectAppointment");
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream());
                streamWriter.Write(postData.ToString());
                streamWriter.Close();
                WebResponse webResponse = webRequest.GetResponse();
                string response = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                webResponse.Close();
                if (!String.IsNullOrEmpty(response))
                {
                    Log.LogEntry("Check Appointment Response: " + response);
                }
                else
                {
                    Log.LogEntry("Check Appointment Response: No Return Response From Server");
                }
                return response;
            }
            catch
            {
                return null;
            }
        }
    }
}
