/*
 * Groups, in one object, an appointment from TalveVex, the Outlook appointment item last selected,
 * and references to a set of Windows Forms controls. It holds data only and has no methods, checks
 * or events. Code that fills it chooses which form's controls and which items it refers to, and
 * code that reads it gets those references back.
 */
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using TalveVex;

namespace NorveLia
{
    public class AppointmentToProcess
    {
        /// <summary>
        /// This is the TalveVex appointment, kept apart from the Outlook item in lastSelection;
        /// nothing here keeps the two in step.
        /// </summary>
        public Appointment currentAppointment { get; set; }

        /// <summary>
        /// Both object properties are plain auto-properties, so they stay null until something
        /// assigns them.
        /// </summary>
        public Outlook.AppointmentItem lastSelection { get; set; }
        /// <summary>
        /// This and every later property only store control references; this class neither creates
        /// nor disposes them.
        /// </summary>
        public Button button1 { get; set; }
        public Label label7 { get; set; }
        public ComboBox ddlSchedule { get; set; }
        public Label lblAppointmentDate { get; set; }
        public Label label6 { get; set; }
        public CheckBox chkEmail { get; set; }
        public CheckBox chkHome { get; set; }
        public CheckBox chkSMS { get; set; }
        public TextBox txtHome { get; set; }
        public Label label5 { get; set; }
        public TextBox txtEmail { get; set; }
        public Button buttonOK { get; set; }
        public Label label4 { get; set; }
        public ComboBox ddlWhen { get; set; }
        public Label label2 { get; set; }
        public ComboBox ddlScript { get; set; }
        public TextBox txtCellPhone { get; set; }
        public Label label1 { get; set; }
        public TextBox txtName { get; set; }
        public Label labelCategory { get; set; }
        public Button buttonCancel { get; set; }
        public Label label3 { get; set; }
        public GroupBox groupBoxCategory { get; set; }
        public Label label8 { get; set; }
        public TextBox txtCustom2 { get; set; }
        public Label lblCustom2 { get; set; }
        public TextBox txtCustom3 { get; set; }
        public Label lblCustom3 { get; set; }
        public TextBox txtCustom1 { get; set; }
        public Label lblCustom1 { get; set; }
        public Button button2 { get; set; }
        public Button button3 { get; set; }
    }
}
