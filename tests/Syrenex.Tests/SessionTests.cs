/*
 * Tests login and logout through a Phone, which starts the dispatch server and boots the app. Each
 * test acts on the screen, then checks the page, the server's cab record and Settings.Cab. A Phone
 * given a cab number starts inside a stored, server-side session.
 */
using System.IO;
using AndroidHost;
using Syrenex.Helpers;
using Syrenex.Pages;
using Xunit;

namespace Syrenex.Tests
{
    public class SessionTests
    {
        [Fact]
        public void Login_WithRosterCab_OpensStandByReportsAndRegistersPush()
        {
            using var phone = new Phone();
            phone.Type("12");
            phone.Tap("<Login>");
            phone.Until(() => phone.Page is StandByPage);
            Assert.True(phone.Server.Cabs["12"].LoggedIn);
            Assert.Equal("12", Settings.Cab);
            // The push id is the server's "cab-" plus the number; the installation stub prints
            // what it saves, and Phone captures the console.
            Assert.Contains("[device] push installation saved {\"push_id\":\"cab-12\"}", phone.Log);
            // Waits for the first position report, which carries Phone's default fix of 10.5,
            // -66.9.
            phone.Until(() => phone.Server.Cabs["12"].Latitude == 10.5);
        }

        [Fact]
        public void Login_WithUnknownCab_AlertsAndKeepsLoginUsable()
        {
            using var phone = new Phone();
            phone.Type("99");
            phone.Tap("<Login>");
            // The server answers success false for a number that is not in its roster.
            phone.Answer("Okay", "alert: Alert: Something was wrong");
            Assert.IsType<LoginPage>(phone.Page);
            Assert.Equal(string.Empty, Settings.Cab);
            Assert.DoesNotContain("(disabled)", phone.Screen);
        }

        [Fact]
        public void Logout_FromStandByToolbar_OpensLoginAndEndsTheSession()
        {
            using var phone = new Phone("12");
            var cached = Path.Combine(Host.DataFolder, "cache", "Syrenex.Models.Trip.json");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "{}");
            phone.Tap("toolbar Logout");
            phone.Until(() => phone.Page is LoginPage);
            Assert.False(phone.Server.Cabs["12"].LoggedIn);
            Assert.Equal(string.Empty, Settings.Cab);
            Assert.False(File.Exists(cached));
        }

        [Fact]
        public void Logout_WhenTheServerFails_ShowsTheBannerAndKeepsTheSession()
        {
            using var phone = new Phone("12");
            // Stopping the host makes the logout request fail.
            phone.StopServer();
            phone.Tap("toolbar Logout");
            phone.Until(() => phone.Shows("Server conection"));
            Assert.IsType<StandByPage>(phone.Page);
            Assert.Equal("12", Settings.Cab);
        }
    }
}
