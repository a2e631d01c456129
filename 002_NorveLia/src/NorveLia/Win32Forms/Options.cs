/*
 * Options dialog that edits the reminder settings held in AppointmentReminder.Default. On load it
 * fills the script, schedule and send-time lists from JSON arrays returned by BusinessLogic,
 * selects the stored values, ticks the stored checkboxes and then adds one checkbox per Outlook
 * calendar to grpCalSync. Saving reads every control back into the settings, joins the ticked
 * calendars' EntryIDs into one string, persists and closes. The manual-reminder checkbox switches
 * between the default group and the calendar group, which sit at the same position on the form.
 */
using TalveVex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using IContainer = System.ComponentModel.IContainer;

namespace NorveLia.Win32Forms
{
    public class Options : Form
    {
        public Options()
        {
            InitializeComponent();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Each item is a KeyValuePair from the dictionary bound in Options_Load; its Key is
            // the id as a string, converted back to int for the numeric settings.
            AppointmentReminder.Default.Script = Convert.ToInt32(((KeyValuePair<string, string>)ddlScript.SelectedItem).Key);
            AppointmentReminder.Default.DefaultTime = ((KeyValuePair<string, string>)ddlWhen.SelectedItem).Key;
            AppointmentReminder.Default.DefaultSchedule = Convert.ToInt32(((KeyValuePair<string, string>)ddlSchedule.SelectedItem).Key);
            AppointmentReminder.Default.SendSMS = chkSMS.Checked;
            AppointmentReminder.Default.SendPhone = chkHome.Checked;
            AppointmentReminder.Default.CheckForReplies = chkUpdateOutlook.Checked;
            AppointmentReminder.Default.Single = chkSingle.Checked;
            AppointmentReminder.Default.LoadReminderManual = chkReminderManually.Checked;
            AppointmentReminder.Default.SendEmail = this.chkEmail.Checked;
            AppointmentReminder.Default.Debug = this.chkLogging.Checked;
            var stringBuilder = new StringBuilder();
            // Collects the Tag of each ticked checkbox followed by a comma, so ticked tags A and B
            // give "A,B,"; when AddControlGroup splits this it gets a trailing empty entry.
            if (grpCalSync.Controls != null && grpCalSync.Controls.Count > 0)
            {
                foreach (var control in grpCalSync.Controls)
                {
                    // Only checkboxes count; AddControlGroup adds nothing else to this group.
                    if (control is CheckBox checkBox)
                    {
                        if (checkBox.Checked)
                        {
                            stringBuilder.Append(checkBox.Tag as string).Append(",");
                        }

                    }



                }
            }

            // Becomes an empty string when nothing is ticked, which AddControlGroup treats as no
            // preselection.
            AppointmentReminder.Default.SelectedCalendars = stringBuilder.ToString();

            AppointmentReminder.Default.Save();
            Close();
        }

        private void Options_Load(object sender, EventArgs e)
        {
            var logic = new BusinessLogic();

            // Each array element must carry PK_ScriptID and Name; Dictionary.Add throws if two
            // elements share an id.
            var scriptsJson = JsonConvert.DeserializeObject<JArray>(logic.GetScripts());
            var scripts = new Dictionary<string, string>();

            foreach (var script in scriptsJson)
            {
                scripts.Add(script["PK_ScriptID"].ToString(), script["Name"].ToString());
            }
            // A dictionary bound through a BindingSource yields KeyValuePair<string, string>
            // items, which the casts below and in buttonSave_Click depend on.
            ddlScript.DataSource = new BindingSource(scripts, null);
            ddlScript.DisplayMember = "Value";
            ddlScript.ValueMember = "Key";

            var schedulesJson = JsonConvert.DeserializeObject<JArray>(logic.GetSchedules());
            var schedules = new Dictionary<string, string>();
            foreach (var schedule in schedulesJson)
            {
                schedules.Add(schedule["PK_ScheduleID"].ToString(), schedule["Description"].ToString());
            }
            ddlSchedule.DataSource = new BindingSource(schedules, null);
            ddlSchedule.DisplayMember = "Value";
            ddlSchedule.ValueMember = "Key";

            var sendTimesJson = JsonConvert.DeserializeObject<JArray>(logic.GetSendTimes());
            var sendTimes = new Dictionary<string, string>();
            foreach (var sendTime in sendTimesJson)
            {
                sendTimes.Add(sendTime["minutes"].ToString(), sendTime["name"].ToString());
            }
            ddlWhen.DataSource = new BindingSource(sendTimes, null);
            ddlWhen.DisplayMember = "Value";
            // Index 1 is the fallback before the stored DefaultTime is searched; it needs at least
            // two send times, or setting it throws.
            ddlWhen.SelectedIndex = 1;
            ddlWhen.ValueMember = "Key";

            // Keys are compared as strings; if none matches the stored value, the earlier
            // selection stays.
            foreach (var obj in ddlWhen.Items)
            {
                var kvp = (KeyValuePair<string, string>)obj;
                if (kvp.Key == AppointmentReminder.Default.DefaultTime.ToString())
                {
                    ddlWhen.SelectedItem = kvp;
                }
            }

            foreach (var obj in ddlScript.Items)
            {
                var kvp = (KeyValuePair<string, string>)obj;
                if (kvp.Key == AppointmentReminder.Default.Script.ToString())
                {
                    ddlScript.SelectedItem = kvp;
                }
            }

            foreach (var obj in ddlSchedule.Items)
            {
                var kvp = (KeyValuePair<string, string>)obj;
                if (kvp.Key == AppointmentReminder.Default.DefaultSchedule.ToString())
                {
                    ddlSchedule.SelectedItem = kvp;
                }
            }

            chkSMS.Checked = AppointmentReminder.Default.SendSMS;
            chkHome.Checked = AppointmentReminder.Default.SendPhone;
            chkEmail.Checked = AppointmentReminder.Default.SendEmail;
            chkUpdateOutlook.Checked = AppointmentReminder.Default.CheckForReplies;
            chkSingle.Checked = AppointmentReminder.Default.Single;
            chkReminderManually.Checked = AppointmentReminder.Default.LoadReminderManual;
            // CheckedChanged fires only when the value changes, so visibility is set here for the
            // case where the stored value equals the designer's checked default.
            grpDefault.Visible = chkReminderManually.Checked;
            grpCalSync.Visible = !chkReminderManually.Checked;
            chkLogging.Checked = AppointmentReminder.Default.Debug;
            AddControlGroup();
        }

        private void AddControlGroup()
        {
            var outlookProcessor = new OutlookService.OutlookServiceProcessor();
            // Outlook is queried on every load of the form.
            var calendars = outlookProcessor.GetCalendars();

            // Checkboxes stack 20 pixels apart from (20,20), so the third calendar sits at y = 60.
            const int x = 20;
            var y = 20;
            var jump = 20;
            string[] preSelected = null;
            if (!string.IsNullOrEmpty(AppointmentReminder.Default.SelectedCalendars))
            {
                preSelected = AppointmentReminder.Default.SelectedCalendars.Split(',');
            }

            foreach (var kvp in calendars)
            {
                var cb = new CheckBox();
                // With no stored selection every calendar starts unticked.
                if (preSelected != null && preSelected.Length > 0)
                {
                    cb.Checked = Array.Exists(preSelected, a => a == kvp.Key);
                }
                cb.Text = kvp.Value;
                cb.Location = new Point(x, y);
                // The EntryID kept here is what buttonSave_Click writes to SelectedCalendars.
                cb.Tag = kvp.Key;
                grpCalSync.Controls.Add(cb);
                y += jump;
            }
        }

        private void chkReminderManually_CheckedChanged(object sender, EventArgs e)
        {
            // Single-event handling can be edited only in manual mode, and because the two groups
            // overlap, one of them is shown at a time.
            chkSingle.Enabled = chkReminderManually.Checked;
            grpDefault.Visible = chkReminderManually.Checked;
            grpCalSync.Visible = !chkReminderManually.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, when one exists, before the base form's own
            // cleanup.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: grpDefault and grpCalSync share location (6,81), chkReminderManually
        /// starts checked and disabled, chkSMS starts checked and chkLogging starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            grpDefault = new GroupBox();
            ddlSchedule = new ComboBox();
            label3 = new Label();
            chkEmail = new CheckBox();
            chkHome = new CheckBox();
            chkSMS = new CheckBox();
            ddlScript = new ComboBox();
            label2 = new Label();
            label1 = new Label();
            ddlWhen = new ComboBox();
            buttonSave = new Button();
            chkSingle = new CheckBox();
            chkUpdateOutlook = new CheckBox();
            chkReminderManually = new CheckBox();
            grpCalSync = new GroupBox();
            chkLogging = new CheckBox();
            grpDefault.SuspendLayout();
            SuspendLayout();
            // 
            // grpDefault
            // 
            grpDefault.Controls.Add(ddlSchedule);
            grpDefault.Controls.Add(label3);
            grpDefault.Controls.Add(chkEmail);
            grpDefault.Controls.Add(chkHome);
            grpDefault.Controls.Add(chkSMS);
            grpDefault.Controls.Add(ddlScript);
            grpDefault.Controls.Add(label2);
            grpDefault.Controls.Add(label1);
            grpDefault.Controls.Add(ddlWhen);
            grpDefault.Location = new Point(6, 81);
            grpDefault.Name = "grpDefault";
            grpDefault.Size = new Size(410, 157);
            grpDefault.TabIndex = 6;
            grpDefault.TabStop = false;
            grpDefault.Text = "Default";
            // 
            // ddlSchedule
            // 
            ddlSchedule.FormattingEnabled = true;
            ddlSchedule.Location = new Point(86, 18);
            ddlSchedule.Name = "ddlSchedule";
            ddlSchedule.Size = new Size(168, 21);
            ddlSchedule.TabIndex = 14;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(25, 21);
            label3.Name = "label3";
            label3.Size = new Size(55, 13);
            label3.TabIndex = 13;
            label3.Text = "Schedule:";
            // 
            // chkEmail
            // 
            chkEmail.AutoSize = true;
            chkEmail.Location = new Point(262, 122);
            chkEmail.Name = "chkEmail";
            chkEmail.Size = new Size(79, 17);
            chkEmail.TabIndex = 12;
            chkEmail.Text = "Send Email";
            chkEmail.UseVisualStyleBackColor = true;
            // 
            // chkHome
            // 
            chkHome.AutoSize = true;
            chkHome.Location = new Point(117, 122);
            chkHome.Name = "chkHome";
            chkHome.Size = new Size(105, 17);
            chkHome.TabIndex = 11;
            chkHome.Text = "Send Phone Call";
            chkHome.UseVisualStyleBackColor = true;
            // 
            // chkSMS
            // 
            chkSMS.AutoSize = true;
            chkSMS.Checked = true;
            chkSMS.CheckState = CheckState.Checked;
            chkSMS.Location = new Point(11, 122);
            chkSMS.Name = "chkSMS";
            chkSMS.Size = new Size(77, 17);
            chkSMS.TabIndex = 10;
            chkSMS.Text = "Send SMS";
            chkSMS.UseVisualStyleBackColor = true;
            // 
            // ddlScript
            // 
            ddlScript.FormattingEnabled = true;
            ddlScript.Location = new Point(86, 45);
            ddlScript.Name = "ddlScript";
            ddlScript.Size = new Size(168, 21);
            ddlScript.TabIndex = 1;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(6, 76);
            label2.Name = "label2";
            label2.Size = new Size(74, 13);
            label2.TabIndex = 4;
            label2.Text = "When to send";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(40, 48);
            label1.Name = "label1";
            label1.Size = new Size(40, 13);
            label1.TabIndex = 1;
            label1.Text = " Script:";
            // 
            // ddlWhen
            // 
            ddlWhen.FormattingEnabled = true;
            ddlWhen.Location = new Point(86, 73);
            ddlWhen.Name = "ddlWhen";
            ddlWhen.Size = new Size(168, 21);
            ddlWhen.TabIndex = 2;
            // 
            // buttonSave
            // 
            buttonSave.Location = new Point(6, 255);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(75, 23);
            buttonSave.TabIndex = 7;
            buttonSave.Text = "Save";
            buttonSave.UseVisualStyleBackColor = true;
            buttonSave.Click += buttonSave_Click;
            // 
            // chkSingle
            // 
            chkSingle.AutoSize = true;
            chkSingle.Location = new Point(12, 58);
            chkSingle.Name = "chkSingle";
            chkSingle.Size = new Size(248, 17);
            chkSingle.TabIndex = 19;
            chkSingle.Text = "Treat Recurring Appointments as Single events\r\n";
            chkSingle.UseVisualStyleBackColor = true;
            // 
            // chkUpdateOutlook
            // 
            chkUpdateOutlook.AutoSize = true;
            chkUpdateOutlook.Location = new Point(12, 12);
            chkUpdateOutlook.Name = "chkUpdateOutlook";
            chkUpdateOutlook.Size = new Size(169, 17);
            chkUpdateOutlook.TabIndex = 18;
            chkUpdateOutlook.Text = "Update Calendar With Replies";
            chkUpdateOutlook.TextAlign = ContentAlignment.TopLeft;
            chkUpdateOutlook.UseVisualStyleBackColor = true;
            // 
            // chkReminderManually
            // 
            chkReminderManually.AutoSize = true;
            chkReminderManually.Checked = true;
            chkReminderManually.CheckState = CheckState.Checked;
            chkReminderManually.Enabled = false;
            chkReminderManually.Location = new Point(12, 35);
            chkReminderManually.Name = "chkReminderManually";
            chkReminderManually.Size = new Size(151, 17);
            chkReminderManually.TabIndex = 20;
            chkReminderManually.Text = "Load Reminders Manually \r\n";
            chkReminderManually.TextAlign = ContentAlignment.TopLeft;
            chkReminderManually.UseVisualStyleBackColor = true;
            chkReminderManually.CheckedChanged += chkReminderManually_CheckedChanged;
            // 
            // grpCalSync
            // 
            grpCalSync.Location = new Point(6, 81);
            grpCalSync.Name = "grpCalSync";
            grpCalSync.Size = new Size(410, 152);
            grpCalSync.TabIndex = 15;
            grpCalSync.TabStop = false;
            grpCalSync.Text = "Choose Calendar to Sync";
            // 
            // chkLogging
            // 
            chkLogging.AutoSize = true;
            chkLogging.Location = new Point(274, 31);
            chkLogging.Name = "chkLogging";
            chkLogging.Size = new Size(100, 17);
            chkLogging.TabIndex = 21;
            chkLogging.Text = "Enable Logging";
            chkLogging.UseVisualStyleBackColor = true;
            chkLogging.Visible = false;
            // 
            // Options
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(434, 296);
            Controls.Add(grpCalSync);
            Controls.Add(chkLogging);
            Controls.Add(chkReminderManually);
            Controls.Add(chkSingle);
            Controls.Add(chkUpdateOutlook);
            Controls.Add(buttonSave);
            Controls.Add(grpDefault);
            Name = "Options";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Options";
            Load += Options_Load;
            grpDefault.ResumeLayout(false);
            grpDefault.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private IContainer components;

        private GroupBox grpDefault;

        private ComboBox ddlSchedule;

        private Label label3;

        private CheckBox chkEmail;

        private CheckBox chkHome;

        private CheckBox chkSMS;

        private ComboBox ddlScript;

        private Label label2;

        private Label label1;

        private ComboBox ddlWhen;

        private Button buttonSave;

        private CheckBox chkSingle;

        /// <summary>
        /// These three checkboxes are public, unlike the other controls, so code holding the form
        /// can read them.
        /// </summary>
        public CheckBox chkUpdateOutlook;

        public CheckBox chkReminderManually;

        private GroupBox grpCalSync;

        public CheckBox chkLogging;
    }
}
