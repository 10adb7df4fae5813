/*
 * Drives the driver through a trip offer, an active trip, the map and the closing rating.
 * Phone.WithOffer starts a test on ConfirmationPage and Phone.OnTrip starts one on TripPage. Taps,
 * typed text and dialog answers drive the UI, and Until waits for a page or a banner. Assertions
 * then read the screen dump, the device log, the server's Trips and Cabs, and Settings.Active.
 * After StopServer the tests expect the "Server conection" banner and an unchanged page.
 */
using System.Linq;
using Syrenex.Helpers;
using Syrenex.Models;
using Syrenex.Pages;
using Xamarin.Forms;
using Xunit;

namespace Syrenex.Tests
{
    public class TripTests
    {
        [Fact]
        public void TripOffer_ShowsTheTripAndAcceptOpensTheTripPage()
        {
            using var phone = Phone.WithOffer();
            Assert.Contains("[device] vibration 500 ms", phone.Log);
            Assert.Contains("[device] sound android.resource://taxiodroid/raw/new_trip", phone.Log);
            Assert.Contains("14:05 13/12 - Ring twice", phone.Screen);
            // The pickup pin opens a maps URL with the address as daddr, even before the offer is
            // accepted.
            phone.Tap("pin Av. Urdaneta 12");
            Assert.Contains("[device] open http://maps.google.com/maps?daddr=Av. Urdaneta 12", phone.Log);
            phone.Tap("<Accept>");
            phone.Until(() => phone.Page is TripPage);
            // Accepting records cab "12" on the server trip and sets Active to "True", the flag
            // under which a foreground push no longer opens an offer.
            Assert.Equal("12", phone.Server.Trips[0].Cab);
            Assert.Equal("True", Settings.Active);
        }

        [Fact]
        public void TripOffer_AcceptWhenTaken_AlertsAndReturnsToStandBy()
        {
            using var phone = Phone.WithOffer();
            // With the trip already assigned to cab "27" on the server, Accept ends in an alert
            // and a return to StandByPage.
            phone.Server.Trips[0].Status = "assigned";
            phone.Server.Trips[0].Cab = "27";
            phone.Tap("<Accept>");
            phone.Answer("Okay", "alert: Trip Information: Another cab has already accepted this trip.");
            phone.Until(() => phone.Page is StandByPage);
        }

        [Fact]
        public void TripOffer_Decline_ReturnsToStandByAndPassesTheOfferOn()
        {
            using var phone = Phone.WithOffer();
            // Logging cab "27" in gives the server another cab, so after Decline the offer goes to
            // "27" and Active stays "False".
            phone.Server.Cabs["27"].LoggedIn = true;
            phone.Tap("<Decline>");
            phone.Until(() => phone.Page is StandByPage);
            Assert.Equal("27", phone.Server.Trips[0].OfferedTo);
            Assert.Equal("False", Settings.Active);
        }

        [Fact]
        public void TripOffer_WhenTheServerFails_ShowsTheBannerAndKeepsTheOffer()
        {
            using var phone = Phone.WithOffer();
            // With the server stopped, Decline keeps ConfirmationPage, and nothing on screen may
            // be marked "(disabled)", so the offer can still be answered.
            phone.StopServer();
            phone.Tap("<Decline>");
            phone.Until(() => phone.Shows("Server conection"));
            Assert.IsType<ConfirmationPage>(phone.Page);
            Assert.DoesNotContain("(disabled)", phone.Screen);
        }

        [Fact]
        public void ActiveTrip_SendsACodeAfterItsConfirmation()
        {
            using var phone = Phone.OnTrip();
            Assert.Contains("+582125550101", phone.Screen);
            phone.Tap("<On my way>");
            // Answer presses the named dialog button, and its optional second argument is text the
            // dialog must show; confirming records the code 20 and turns the button to
            // SyrenexCodeButtonOn.
            phone.Answer("Yes", "alert: On my way: Do you want to send this code to the company?");
            phone.Answer("Okay", "alert: Code Send: The code was sent succesfully");
            Assert.Equal(new[] { 20 }, phone.Server.Trips[0].Codes);
            // The button is found by its text among the children of the page's ScrollView content,
            // read inside phone.Ui, which returns the lambda's result.
            var button = phone.Ui(() => ((ScrollView)((ContentPage)phone.Page).Content).Content.LogicalChildren.OfType<Button>().First(b => b.Text == "On my way"));
            Assert.Equal(Generals.Palette.SyrenexCodeButtonOn, button.BackgroundColor);
        }

        [Fact]
        public void ActiveTrip_RefusedCodeSendsNothingAndNoShowEndsTheTripOnStandBy()
        {
            using var phone = Phone.OnTrip();
            phone.Tap("<Arrived>");
            // Refusing the code dialog sends nothing; No show then needs Yes and Okay before the
            // trip ends as "no_show" and Active returns to "False".
            phone.Answer("No");
            Assert.Empty(phone.Server.Trips[0].Codes);
            phone.Tap("<No show>");
            phone.Answer("Yes");
            phone.Answer("Okay");
            phone.Until(() => phone.Page is StandByPage);
            Assert.Equal("no_show", phone.Server.Trips[0].Status);
            Assert.Equal("False", Settings.Active);
        }

        [Fact]
        public void ActiveTrip_WhenTheServerFails_ShowsTheBanner()
        {
            using var phone = Phone.OnTrip();
            // A failed code send keeps the driver on TripPage with the banner.
            phone.StopServer();
            phone.Tap("<Arrived>");
            phone.Answer("Yes");
            phone.Until(() => phone.Shows("Server conection"));
            Assert.IsType<TripPage>(phone.Page);
        }

        [Fact]
        public void ActiveTrip_ContactPassengerDialsAfterConfirmation()
        {
            using var phone = Phone.OnTrip();
            phone.Tap("<Contact Passenger>");
            // Dialling happens only after Yes, through a tel: URI with the passenger number.
            phone.Answer("Yes", "alert: Dial number");
            Assert.Contains("[device] open tel:+582125550101", phone.Log);
        }

        [Fact]
        public void ActiveTrip_KeepsTheDriverBusyForTheSearchAndPushes()
        {
            using var phone = Phone.OnTrip();
            // A search result with an assigned trip goes straight to NewTripHandler, yet the later
            // push must still leave TripPage in place.
            phone.Ui(() => App.SearchTripTask.NewTripHandler(new Response { success = true, trip_assigned = true, trip = new Trip { id = "9" } }));
            phone.Push();
            Assert.IsType<TripPage>(phone.Page);
        }

        [Fact]
        public void TripMap_AddressOpensTheMapWithThePickupPin()
        {
            using var phone = Phone.OnTrip();
            // The address opens MapsPage, whose pin label joins the address with the offer line;
            // the host's Back returns to TripPage with Active still "True".
            phone.Tap("Av. Urdaneta 12");
            phone.Until(() => phone.Page is MapsPage);
            Assert.Contains("pin Av. Urdaneta 12 - 14:05 13/12 - Ring twice", phone.Screen);
            AndroidHost.Host.Back();
            phone.Until(() => phone.Page is TripPage);
            Assert.Equal("True", Settings.Active);
        }

        [Fact]
        public void ClosingTrip_FareAndRatingEndTheTripOnStandBy()
        {
            using var phone = Phone.OnTrip();
            phone.Tap("<Finished>");
            phone.Answer("Yes");
            phone.Answer("Okay");
            phone.Until(() => phone.Page is RatingPage);
            // The second argument of Tap picks the fourth matching star, which reaches the server
            // as rating 4 together with the fare 12.5.
            phone.Tap("image ic_star", 4);
            phone.Type("12.5");
            phone.Tap("<Enviar>");
            phone.Until(() => phone.Page is StandByPage);
            var trip = phone.Server.Trips[0];
            Assert.Equal(("finished", 12.5f, 4), (trip.Status, trip.ReportedFare.Value, trip.Rating.Value));
            Assert.Equal("False", Settings.Active);
        }

        [Fact]
        public void Rating_ChecksTheRatingTheFareAndTheServerAnswer()
        {
            using var phone = new Phone("12");
            // The checks run in order: a rating is required, then a fare, then the fare must
            // parse; only "10" passes all three and reaches the server.
            phone.Ui(() => Application.Current.MainPage = new RatingPage(new Trip { id = "9" }));
            phone.Tap("<Enviar>");
            phone.Answer("Aceptar", "Por favor seleccione el nivel de satisfacción");
            phone.Tap("image ic_star", 3);
            // After the third star is tapped, entry [4] shows the favon image and [5] shows
            // favoff, so the stars light up to the chosen one.
            Assert.Contains("[4] image ic_star_favon.png\n[5] image ic_star_favoff.png", phone.Screen);
            phone.Tap("<Enviar>");
            phone.Answer("Aceptar", "Por favor ingrese el monto a cobrar");
            phone.Type("abc");
            phone.Tap("<Enviar>");
            phone.Answer("Okay", "The reported fare is not valid.");
            phone.Type("10");
            phone.Tap("<Enviar>");
            // A valid rating and fare still end in the connection alert here, and the page stays
            // RatingPage.
            phone.Answer("Okay", "alert: Server conection");
            Assert.IsType<RatingPage>(phone.Page);
        }
    }
}
