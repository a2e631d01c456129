/*
 * Holds an appointment's global ID, name, and start and end as strings.
 */
namespace TalveVex {
    public class OutlookAppointment {
        public string GlobalAppointmentID { get; set; }
        public string name { get; set; }
        public string start { get; set; }
        public string end { get; set; }
    }
}
