/*
 * Checks which page the app opens at start and how a push is handled depending on whether the app
 * is in front or in the background. Each test builds a disposable Phone and drives the host with
 * Home, Open or a notification tap. It calls Settle or Until so the UI can catch up, then reads
 * Page, the Screen dump, the Log and Host.Notifications.
 */
using AndroidHost;
using Syrenex.Helpers;
using Syrenex.Pages;
using Xunit;

namespace Syrenex.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_WithoutStoredCab_OpensLoginPage()
        {
            // Built without an argument the phone lands on LoginPage, while the tests below pass
            // "12" and land on StandByPage.
            using var phone = new Phone();
            Assert.IsType<LoginPage>(phone.Page);
            Assert.Contains("[2] <Login>", phone.Screen);
        }

        [Fact]
        public void Start_WithStoredCab_OpensStandByAndResumeClearsNotifications()
        {
            using var phone = new Phone("12");
            Assert.IsType<StandByPage>(phone.Page);
            Assert.Contains("toolbar Logout", phone.Screen);
            Host.Home();
            phone.Settle();
            // After Home and Settle, a push posts a notification and leaves the page alone; Open
            // then clears that notification.
            phone.Push();
            Assert.Single(Host.Notifications);
            Host.Open();
            phone.Settle();
            Assert.Empty(Host.Notifications);
            Assert.IsType<StandByPage>(phone.Page);
        }

        [Fact]
        public void Push_InBackground_PostsNotificationWhoseTapOpensConfirmation()
        {
            using var phone = new Phone("12");
            Host.Home();
            phone.Settle();
            phone.Push();
            Assert.Contains("[device] notification posted: Syrenex - Nuevo Viaje Disponible", phone.Log);
            Assert.Contains("[device] sound android.resource://taxiodroid/raw/new_trip", phone.Log);
            Host.TapNotification();
            phone.Until(() => Host.InFront && phone.Page is ConfirmationPage);
            Assert.Contains("Av. Urdaneta 12", phone.Screen);
            Assert.Empty(Host.Notifications);
        }

        [Fact]
        public void Push_InFront_OpensConfirmationOnlyWhileTheDriverIsFree()
        {
            using var phone = new Phone("12");
            // Settings.Active is a string flag: with "True" a foreground push leaves StandByPage
            // in place, with "False" the same push opens ConfirmationPage, and no notification is
            // left either way.
            Settings.Active = "True";
            phone.Push();
            Assert.IsType<StandByPage>(phone.Page);
            Settings.Active = "False";
            phone.Push();
            Assert.IsType<ConfirmationPage>(phone.Page);
            Assert.Empty(Host.Notifications);
        }
    }
}
