/*
 * Holds one appointment as settable properties with no logic of their own, so whatever code
 * creates or loads an instance must fill each foreign-key ID and related object and keep them
 * consistent.
 */
using System;

namespace TalveVex
{
    public class Appointment
    {
        public int PK_AppointmentID { get; set; }

        public int FK_BusinessID { get; set; }

        public int FK_ScheduleID { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int FK_AppointmentStatus { get; set; }

        public bool SendPhoneCall { get; set; }

        public bool SendSMS { get; set; }

        public bool SendEmail { get; set; }

        /// <summary>
        /// Obsolete makes the compiler warn with this message wherever ClientName is used, but the
        /// property still stores its value.
        /// </summary>
        [Obsolete("Use FK_CustomerID instead")]
        public string ClientName { get; set; }

        public int? FK_CustomerID { get; set; }

        /// <summary>
        /// Nothing here ties this object to FK_CustomerID, so setting one leaves the other
        /// unchanged and the two can disagree.
        /// </summary>
        public Customer Customer { get; set; }

        public string HomePhone { get; set; }

        public string CellPhone { get; set; }

        public string Email { get; set; }

        public int FK_ScriptID { get; set; }

        public string Source { get; set; }

        public DateTime DateInserted { get; set; }

        public int MinutesBeforeHand { get; set; }

        public string CustomerReference { get; set; }

        public string InboundMessageID { get; set; }

        public int FK_BillingID { get; set; }

        public string Custom1 { get; set; }

        public string Custom2 { get; set; }

        public string Custom3 { get; set; }

        public int? FK_UserID { get; set; }

        public DateTime? SMSSentDate { get; set; }

        public string CustomerRef { get; set; }

        public int? ParentAppointmentID { get; set; }

        public string RecurringType { get; set; }

        public DateTime? RecurringEndDate { get; set; }

        /// <summary>
        /// DefaultValue is only metadata for designers and serializers; the property starts as
        /// false because that is bool's own default.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsGroupAppointment { get; set; }

        public int? RecurringWeeks { get; set; }

        public DateTime? CustomSendTime { get; set; }

        public int? FK_GroupId { get; set; }

        public string ReturnedMessage { get; set; }

        public int? ResponseStatus { get; set; }

        /// <summary>
        /// These nullable UTC values are stored apart from StartTime and EndTime and are not
        /// computed from them.
        /// </summary>
        public DateTime? StartTimeUTC { get; set; }

        public DateTime? EndTimeUTC { get; set; }

        public DateTime? DeletedDate { get; set; }

        public string color { get; set; }

        public string LastUpdated { get; set; }

        public DateTime? ReplyDateTime { get; set; }

        public int? FkSequenceId { get; set; }
    }
}
