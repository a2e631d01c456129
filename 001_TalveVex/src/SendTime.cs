/*
 * Pairs a send-time label with its minute count, stored as text.
 */
namespace TalveVex {
    public class SendTime {
        public string name { get; set; }
        public string minutes { get; set; }
    }
}
