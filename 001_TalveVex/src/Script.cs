/*
 * Describes a script by key and name, plus three optional custom fields, each with its own enabled
 * flag, display name and required flag.
 */
namespace TalveVex {
    public class Script {
        public int Pk_ScriptID { get; set; }
        public string Name { get; set; }
        public bool Custom1Enabled { get; set; }
        public bool Custom2Enabled { get; set; }
        public bool Custom3Enabled { get; set; }
        public string Custom1Name { get; set; }
        public string Custom2Name { get; set; }
        public string Custom3Name { get; set; }
        public bool Custom1Required { get; set; }
        public bool Custom2Required { get; set; }
        public bool Custom3Required { get; set; }
    }
}
