/*
 * Holds one contact as a name and number, both plain settable strings.
 */
using TalveVex;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using PhoneNumbers;

public class ARContactItem
{
    public string name { get; set; }
    public string number { get; set; }
}
