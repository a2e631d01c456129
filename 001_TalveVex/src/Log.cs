/*
 * Wraps one shared NLog logger and writes trace messages only while the Debug setting is on.
 */
namespace TalveVex {
    public static class Log {
        public static NLog.Logger Instance { get; private set; }
        static Log() {
            Instance = NLog.LogManager.GetCurrentClassLogger();
        }
        public static void LogEntry(string Message) {
            // Any failure, even reading that setting, is swallowed silently.
            try {
                if (AppointmentReminder.Default.Debug) {
                    Instance.Trace(Message);
                }
            } catch (System.Exception) {
                //Ignore
            }
        }
    }
}
