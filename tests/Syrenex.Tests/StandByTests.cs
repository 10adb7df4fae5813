/*
 * Tests the two repeating StandBy tasks, App.SendCurrentLocationTask and App.SearchTripTask, by
 * running Send on the app's UI looper through Phone.Run and awaiting it, so each step has ended
 * before the asserts. The failure tests count the calls: a warning must stay hidden through three
 * failed sends in a row and appear on the fourth.
 */
using System.Threading.Tasks;
using AndroidHost;
using Syrenex.Helpers;
using Syrenex.Models;
using Syrenex.Pages;
using Xunit;

namespace Syrenex.Tests
{
    public class StandByTests
    {
        [Fact]
        public async Task LocationReporting_SendsTheFixToTheServer()
        {
            using var phone = new Phone("12");
            Host.Gps = new Android.Locations.Location(10.6, -66.8);
            await phone.Run(() => App.SendCurrentLocationTask.Send());
            Assert.Equal(10.6, phone.Server.Cabs["12"].Latitude);
            Assert.Equal(-66.8, phone.Server.Cabs["12"].Longitude);
        }

        [Fact]
        public async Task LocationReporting_WarnsOnTheFourthMissingFixAndHidesOnTheNextSend()
        {
            using var phone = new Phone("12", gps: false);
            // With no GPS fix, the send made while booting has already failed once. The next two
            // sends make three failures with no warning, and the third send after this line makes
            // the fourth.
            Assert.Equal(1, App.SendCurrentLocationTask.LocationErrorsCounter);
            await phone.Run(() => App.SendCurrentLocationTask.Send());
            await phone.Run(() => App.SendCurrentLocationTask.Send());
            Assert.False(phone.Shows("Location Warning"));
            await phone.Run(() => App.SendCurrentLocationTask.Send());
            Assert.True(phone.Shows("Location Warning"));
            Host.Gps = new Android.Locations.Location(10.5, -66.9);
            // A fix makes the send succeed, which hides the warning and resets the counter to 0.
            await phone.Run(() => App.SendCurrentLocationTask.Send());
            Assert.False(phone.Shows("Location Warning"));
            Assert.Equal(0, App.SendCurrentLocationTask.LocationErrorsCounter);
        }

        [Fact]
        public async Task LocationReporting_WarnsOnTheFourthServerFailure()
        {
            using var phone = new Phone("12");
            phone.StopServer();
            for (int i = 0; i < 3; i++)
                await phone.Run(() => App.SendCurrentLocationTask.Send());
            Assert.False(phone.Shows("Server conection"));
            await phone.Run(() => App.SendCurrentLocationTask.Send());
            Assert.True(phone.Shows("Server conection"));
            // Server failures show their own banner; with a fix present, the missing-fix counter
            // stays at 0.
            Assert.Equal(0, App.SendCurrentLocationTask.LocationErrorsCounter);
        }

        [Fact]
        public async Task TripSearch_OfferedTripOpensConfirmation()
        {
            using var phone = new Phone("12");
            phone.Dispatch();
            // The test expects next_trip to offer the dispatched trip to cab 12, and the app then
            // opens ConfirmationPage and sets Settings.Active to "Waiting".
            await phone.Run(() => App.SearchTripTask.Send());
            Assert.IsType<ConfirmationPage>(phone.Page);
            Assert.Equal("Waiting", Settings.Active);
        }

        [Fact]
        public async Task TripSearch_WarnsOnTheFourthServerFailure()
        {
            using var phone = new Phone("12");
            phone.StopServer();
            for (int i = 0; i < 3; i++)
                await phone.Run(() => App.SearchTripTask.Send());
            Assert.False(phone.Shows("Server conection"));
            await phone.Run(() => App.SearchTripTask.Send());
            Assert.True(phone.Shows("Server conection"));
        }

        [Fact]
        public void NewTripHandler_OpensOnlyASuccessfulAssignedTripWhileTheDriverIsFree()
        {
            using var phone = new Phone("12");
            var trip = new Trip { id = "9", pickup = "Calle 1" };
            phone.Ui(() =>
            {
                // None of these three opens a trip: the first lacks trip_assigned, the second
                // lacks success and the third lacks a trip.
                App.SearchTripTask.NewTripHandler(new Response { success = true, trip_assigned = false, trip = trip });
                App.SearchTripTask.NewTripHandler(new Response { success = false, trip_assigned = true, trip = trip });
                App.SearchTripTask.NewTripHandler(new Response { success = true, trip_assigned = true });
            });
            Assert.IsType<StandByPage>(phone.Page);
            // Active "Waiting", the value set when an offer is shown, must block even a complete
            // response.
            Settings.Active = "Waiting";
            phone.Ui(() => App.SearchTripTask.NewTripHandler(new Response { success = true, trip_assigned = true, trip = trip }));
            Assert.IsType<StandByPage>(phone.Page);
            Settings.Active = "False";
            // With Active "False", the complete response opens ConfirmationPage, and the test
            // expects any App.Args left from before to be cleared.
            App.Args = new Response();
            phone.Ui(() => App.SearchTripTask.NewTripHandler(new Response { success = true, trip_assigned = true, trip = trip }));
            Assert.IsType<ConfirmationPage>(phone.Page);
            Assert.Null(App.Args);
        }
    }
}
