/*
 * Pairs a schedule's numeric key with its description text.
 */
namespace TalveVex {
    public class Schedule {
        public int PK_ScheduleID { get; set; }
        public string Description { get; set; }
    }
}
