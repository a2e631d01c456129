using System;
using System.IO;
using TalveVex;
using Xunit;

namespace Backend.Tests
{
    public class BusinessLogicTests
    {
        [Fact]
        public void LogEntryWritesOnlyWhileDebugIsOn()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "TalveVex.log");
            var on = Guid.NewGuid().ToString("N");
            var off = Guid.NewGuid().ToString("N");
            AppointmentReminder.Default.Debug = true;
            Log.LogEntry(on);
            AppointmentReminder.Default.Debug = false;
            Log.LogEntry(off);
            string text;
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains(on, text);
            Assert.DoesNotContain(off, text);
        }

        [Fact]
        public void DropdownNameFallsBackFromCellPhoneToEmailToHomePhoneToName()
        {
            var customer = new Customer { CustomerName = "Ann", CellPhone = "021555123", Email = "ann@example.com", HomePhone = "095551234" };
            Assert.Equal("Ann (021555123)", customer.DropdownName);
            customer.CellPhone = "";
            Assert.Equal("Ann (ann@example.com)", customer.DropdownName);
            customer.Email = null;
            Assert.Equal("Ann (095551234)", customer.DropdownName);
            customer.HomePhone = "";
            Assert.Equal("Ann", customer.DropdownName);
        }
    }
}
