using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BackEnd;
using TalveVex;
using Xunit;

// The settings, the list cache and the add-in module are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The back-end stand-in, started in-process on a free port, and the settings that point
    /// BusinessLogic at it.
    /// </summary>
    public static class TestBackEnd
    {
        public static readonly string Url;
        public static readonly Server Server;

        static TestBackEnd()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/apioutlook/";
            Server = new Server(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json"));
            Server.Start();
        }

        public static BusinessLogic SignIn(bool single = false)
        {
            AppointmentReminder.Default.ServerUrl = Url;
            AppointmentReminder.Default.UserName = "demo";
            AppointmentReminder.Default.Password = "demo-password";
            AppointmentReminder.Default.Single = single;
            return new BusinessLogic();
        }

        /// <summary>
        /// Adds a one-hour reminder with script 2, send time 60 and schedule 1.
        /// </summary>
        public static string Insert(BusinessLogic logic, string entryId, DateTime start, bool single = false)
        {
            return logic.InsertAppointment(entryId, "Ann", "2", "60", "021555123", "", "ann@example.com", true, false, true, start, start.AddHours(1), "1", "Room 4", "", "", entryId, single);
        }
    }
}
