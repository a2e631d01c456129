using AddinExpress.MSO;
using Newtonsoft.Json;
using System;
using TalveVex;
using IContainer = System.ComponentModel.IContainer;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace NorveLia
{
    /// <summary>
    /// The add-in's start: Outlook loads this module, and once startup is complete it listens to
    /// the default calendar so that a changed appointment moves its reminder on the back end.
    /// </summary>
    public class AddinModule : ADXAddinModule
    {
        public AddinModule()
        {
            InitializeComponent();
        }

        public static new AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        public Outlook._Application OutlookApp
        {
            get { return HostApplication as Outlook._Application; }
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            calendarEvents = new OutlookItemsEventsClass(this);
            calendarEvents.ConnectTo(OutlookApp.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar));
        }

        private void adxRibbonButtonOptions_OnClick(object sender, EventArgs e)
        {
            using (var options = new Win32Forms.Options())
            {
                options.ShowDialog();
            }
        }

        /// <summary>
        /// Gives the item's stored reminder the item's new start and end. An item that is not an
        /// appointment, or has no reminder on the back end, is left alone.
        /// </summary>
        public void AppointmentWrite(object item)
        {
            var appointment = item as Outlook.AppointmentItem;
            if (appointment == null)
            {
                return;
            }
            var logic = new BusinessLogic();
            var response = logic.SelectAppointment(appointment.EntryID, appointment.Start, false);
            if (string.IsNullOrEmpty(response))
            {
                return;
            }
            var stored = JsonConvert.DeserializeObject<Appointment>(response);
            logic.UpdateAppointment(appointment.EntryID, stored.ClientName, stored.FK_ScriptID.ToString(), stored.MinutesBeforeHand.ToString(), stored.CellPhone, stored.HomePhone, stored.Email, stored.SendSMS, stored.SendPhoneCall, stored.SendEmail, appointment.Start, appointment.End, stored.FK_ScheduleID.ToString(), stored.Custom1, stored.Custom2, stored.Custom3, stored.StartTime, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            adxRibbonButtonOptions = new ADXRibbonButton(components);
            // 
            // adxRibbonButtonOptions
            // 
            adxRibbonButtonOptions.Caption = "Options";
            adxRibbonButtonOptions.OnClick += adxRibbonButtonOptions_OnClick;
            // 
            // AddinModule
            // 
            AddinStartupComplete += AddinModule_AddinStartupComplete;
        }

        private IContainer components;

        private OutlookItemsEventsClass calendarEvents;

        public ADXRibbonButton adxRibbonButtonOptions;
    }
}
