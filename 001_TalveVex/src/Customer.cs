/*
 * Holds one customer's contact details and notification choices, and builds a display label
 * pairing the name with the first contact detail that is present.
 */
namespace TalveVex {
    public class Customer {
        public int PK_CustomerID { get; set; }
        public int FK_BusinessID { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }
        public string CellPhone { get; set; }
        public string HomePhone { get; set; }
        public bool SendSMS { get; set; }
        public bool SendEmail { get; set; }
        public bool SendPhone { get; set; }
        public bool isActive { get; set; }

        public string DropdownName {
            get {
                // Cell phone wins over email, which wins over home phone; null or empty values are
                // skipped, so a customer with no cell phone but an email shows as "Name (email)".
                if (!string.IsNullOrEmpty(this.CellPhone)) {
                    return this.CustomerName + " (" + this.CellPhone + ")";
                } else if (!string.IsNullOrEmpty(this.Email)) {
                    return this.CustomerName + " (" + this.Email + ")";
                } else if (!string.IsNullOrEmpty(this.HomePhone)) {
                    return this.CustomerName + " (" + this.HomePhone + ")";
                } else
                    return this.CustomerName;
            }
        }
    }
}
