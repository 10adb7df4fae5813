/*
 * Shows an incoming trip offer and lets the driver accept or decline it. The constructor vibrates,
 * plays a sound, builds the layout, subscribes to location-send results and sets Settings.Active
 * to "Waiting", then starts LoadData without awaiting it. LoadData fills the address and details
 * labels and centres the map on the pickup point or, lacking one, on the device's current
 * location, adding a pin that opens the platform maps app. The accept and decline handlers call
 * the trip service and, on success, replace the application's main page, otherwise showing the
 * inline alert panel. OnDisappearing sets Settings.Active to "False".
 */
using Syrenex.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syrenex.Dependencies;
using Syrenex.Helpers;
using Syrenex.Services;
using Garledor;
using Xamarin.Forms.Maps;

namespace Syrenex.Pages
{
    public class ConfirmationPage: ContentPage
    {
        /// <summary>
        /// The trip on offer, set once in the constructor; LoadData, the pin handler and both
        /// button handlers read its pickup text, geolocation and id.
        /// </summary>
        public Trip CurrentTrip;
        Button AcceptButton;
        Button DeclineButton;
        Button LogoutButton;
        Label DetailsLabel;
        Label AddressLabel;
        /// <summary>
        /// Built in InitializeComponents; LoadData moves its visible region and adds the pickup
        /// pin.
        /// </summary>
        Map map;
        /// <summary>
        /// Hidden panel holding the two alert labels, shown by ShowAlertMessage and hidden by
        /// HideAlertMessage.
        /// </summary>
        StackLayout AlertLayout;
        Label TitleAlertLabel;
        Label MessageAlertLabel;

        public ConfirmationPage(Trip trip)
        {
            //Variables
            var vibrator = DependencyService.Get<Refractored.Xam.Vibrate.Abstractions.IVibrate>();
            // Vibration length passed as 500, followed by the new-trip sound, so the driver is
            // alerted as soon as the page is created.
            vibrator.Vibration(500);
            var audio = DependencyService.Get<IAudio>();
            audio.PlayMp3File("new_trip.mp3");

            CurrentTrip = trip;

            //Components
            InitializeComponents();
            // Runs after InitializeComponents because the subscription callback writes to the
            // alert labels and panel, which must already exist.
            Suscriptions();

            //Lock
            Syrenex.Helpers.Settings.Active = "Waiting";

            // Not awaited. The label text is set before LoadData's first await, so it is in place
            // when the constructor returns; centring on the current location may finish later.
            LoadData().ConfigureAwait(false);
        }

        /// <summary>
        /// Suscriptions methods
        /// </summary>
        private void Suscriptions()
        {
            // The callback switches on the result string: the two warning values show the matching
            // alert, "Send" hides it, and any other value is ignored.
            MessagingCenter.Subscribe<Syrenex.Helpers.SendCurrentLocation, string>(this, Generals.SendCurrentLocationResult, (sender, arg) =>
            {
                switch (arg)
                {
                    case "LocationWarning":

                        ShowAlertMessage(AppResources.LocationWarningTitle, AppResources.LocationWarningMessage);

                        break;

                    case "ServerConnectionWarning":

                        ShowAlertMessage(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage);

                        break;

                    case "Send":

                        HideAlertMessage();

                        break;
                }
            });
        }

        public async Task LoadData()
        {
            // A null pickup becomes an empty label, so the pin label copied from it below is also
            // empty.
            AddressLabel.Text = CurrentTrip.pickup == null ? string.Empty : CurrentTrip.pickup;
            // Time in 24-hour form then day/month, a dash, and the notes or the localized
            // no-details text when notes are null or empty.
            DetailsLabel.Text = CurrentTrip.pickup_at.ToString("HH:mm dd/MM") + " - " + (!string.IsNullOrEmpty(CurrentTrip.notes) ? CurrentTrip.notes : AppResources.NoDetailsTrip);

            // With a pickup position the map centres there at a 0.3 mile radius; otherwise it
            // centres on the current location at the same radius.
            if (CurrentTrip.geolocation != null)
            {
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(CurrentTrip.geolocation.latitude, CurrentTrip.geolocation.longitude), Distance.FromMiles(0.3)));
            }
            else
            {
                Generals generals = new Generals();
                var pointlatlng = await generals.CurrentLocation(); //Get Current Location
                // Index 0 of the returned value is used as latitude and index 1 as longitude.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(pointlatlng[0], pointlatlng[1]), Distance.FromMiles(0.3)));
            }

            // Without a pickup position no pin is added, so the maps link is only available when
            // the trip has a geolocation.
            if (CurrentTrip.geolocation == null)
            {
                return;
            }

            Position pointPickup = new Position(CurrentTrip.geolocation.latitude, CurrentTrip.geolocation.longitude);

            // The pin reuses the label text already set above, so it shows the same address and
            // details as the page.
            var pinPickup = new Pin
            {
                Type = PinType.Place,
                Position = pointPickup,
                Label = AddressLabel.Text,
                Address = DetailsLabel.Text
            };

            map.Pins.Add(pinPickup);

            pinPickup.Clicked += Pin_Clicked;       
        }

        private void Pin_Clicked(object sender, EventArgs e)
        {
            // Only iOS and Android open a maps app; on any other platform a pin click does
            // nothing.
            switch (Device.OS)
            {
                case TargetPlatform.iOS:
                    // The pickup address is escaped, so a '#', '&' or '?' in it stays in the daddr
                    // value.
                    Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?daddr={0}", Uri.EscapeDataString(CurrentTrip.pickup ?? string.Empty))));
                    break;

                case TargetPlatform.Android:
                    // A null pickup gives an empty daddr value rather than an exception.
                    Device.OpenUri(new Uri(string.Format("http://maps.google.com/maps?daddr={0}", Uri.EscapeDataString(CurrentTrip.pickup ?? string.Empty))));
                    break;
            }
        }

        async void DeclineButton_Clicked(object sender, EventArgs e)
        {
            // Both buttons are disabled before the request so a second tap cannot send another
            // decline or an accept for the same trip.
            DisableControls();
            await Generals.AnimateButton((Button)sender);
            Response response = await RESTService<TripService, Response>.Instance.DeclineTrip(CurrentTrip.id);
            if(response != null && response.success)
            {
                // On success the page is replaced and the driver returns to standby.
                Application.Current.MainPage = Generals.CreateNavPage(new StandByPage());
            }
            else
            {
                ShowAlertMessage(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage);
            }
            // Runs on both success and failure, so the buttons are usable again after a failed
            // request with the alert shown.
            EnableControls();
        }

        async void AcceptButton_Clicked(object sender, EventArgs e)
        {
            DisableControls();
            await Generals.AnimateButton((Button)sender);
            Response response = await RESTService<TripService,Response>.Instance.AcceptTrip(CurrentTrip.id);
            // A null response and a response with success false are both treated as a connection
            // failure.
            if(response != null && response.success)
            {
                // trip_assigned false means this driver got the trip and moves to the trip page;
                // true means it has gone elsewhere.
                if(!response.trip_assigned)
                {
                    Application.Current.MainPage = Generals.CreateNavPage(new TripPage(CurrentTrip));
                }
                else
                {
                    // The main page is replaced once the driver has closed the alert.
                    await DisplayAlert(AppResources.TripTakenWarningTitle,AppResources.TripTakenWarningMessage,AppResources.OK);
                    Application.Current.MainPage = Generals.CreateNavPage(new StandByPage());
                }
            }
            else
            {
                ShowAlertMessage(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage);
            }
            // Also runs after the main page has been replaced, re-enabling buttons on a page that
            // is no longer shown.
            EnableControls();
        }

        void DisableControls()
        {
            AcceptButton.IsEnabled = false;
            DeclineButton.IsEnabled = false;
        }

        void EnableControls()
        {
            AcceptButton.IsEnabled = true;
            DeclineButton.IsEnabled = true;
        }

        void ShowAlertMessage(string title, string message)
        {
            TitleAlertLabel.Text = title;
            MessageAlertLabel.Text = message;
            AlertLayout.IsVisible = true;
        }

        void HideAlertMessage()
        {
            AlertLayout.IsVisible = false;
        }

        protected override void OnDisappearing()
        {
            // Clears the "Waiting" value set in the constructor when the page leaves the screen.
            Helpers.Settings.Active = "False";
        }

        public void InitializeComponents()
        {
            // Each child is positioned with constraints; most sit a fixed gap below the previous
            // view, so they stack downward from the title.
            RelativeLayout rootLayout = new RelativeLayout()
            {
                BackgroundColor = Color.White,
            };

            Label Information = new Label()
            {
                Text = AppResources.ConfirmationMessageText,
                FontAttributes = FontAttributes.Bold,
                TextColor = Generals.Palette.SyrenexTitle,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Center
            };

            // Title at x 20, y 20, full width less 20 on each side, height 20.
            rootLayout.Children.Add(Information, Constraint.Constant(20), Constraint.Constant(20), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(20));

            map = new Map
            {
                IsShowingUser = true,
                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Map starts 5 below the title (y 45), spans the full width and is 220 high, so the
            // next label starts at 45 + 220 + 10 = 275.
            rootLayout.Children.Add(map, Constraint.Constant(0), Constraint.RelativeToView(Information, (parent, v) => { return v.Y + v.Height + 5; }), Constraint.RelativeToParent((p) => { return p.Width; }), Constraint.Constant(220));

            Label AddressDescription = new Label()
            {
                Text = AppResources.Address,
                FontAttributes = FontAttributes.Bold,
                TextColor = Generals.Palette.SyrenexWarning,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start
            };

            rootLayout.Children.Add(AddressDescription, Constraint.Constant(20), Constraint.RelativeToView(map, (parent, v) => { return v.Y + v.Height + 10; }), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(30));

            AddressLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Generals.Palette.SyrenexTitle,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start,
            };

            rootLayout.Children.Add(AddressLabel, Constraint.Constant(20), Constraint.RelativeToView(AddressDescription, (parent, v) => { return v.Y + v.Height; }), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(30));

            Label DetailsDescription = new Label()
            {
                Text = AppResources.Details,
                FontAttributes = FontAttributes.Bold,
                TextColor = Generals.Palette.SyrenexWarning,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start
            };

            rootLayout.Children.Add(DetailsDescription, Constraint.Constant(20), Constraint.RelativeToView(AddressLabel, (parent, v) => { return v.Y + v.Height + 10; }), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(30));

            DetailsLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Generals.Palette.SyrenexTitle,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start,
            };

            rootLayout.Children.Add(DetailsLabel, Constraint.Constant(20), Constraint.RelativeToView(DetailsDescription, (parent, v) => { return v.Y + v.Height; }), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(30));

            TitleAlertLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };

            MessageAlertLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White
            };

            AlertLayout = new StackLayout()
            {
                BackgroundColor = Generals.Palette.SyrenexAlert,
                Padding = new Thickness(10, 10, 10, 10),
                Children =
                {
                    TitleAlertLabel,
                    MessageAlertLabel
                },
                IsVisible = false
            };

            // Placed under the details label with a fixed height of 70; the buttons below do not
            // depend on its position.
            rootLayout.Children.Add(AlertLayout, Constraint.Constant(20), Constraint.RelativeToView(DetailsLabel, (parent, v) => { return v.Y + v.Height + 10; }), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(70));

            AcceptButton = new Button()
            {
                Text = AppResources.Accept,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Generals.Palette.SyrenexPrimary,
                BorderRadius = 0
            };

            AcceptButton.Clicked += AcceptButton_Clicked;

            // Y is parent height minus 50, pinning the 40-high button 10 above the bottom
            // regardless of the alert panel. Width is W/2 - 30: with W 400 it is 170, spanning x
            // 20 to 190.
            rootLayout.Children.Add(AcceptButton, Constraint.Constant(20), Constraint.RelativeToView(AlertLayout, (p,v) => { return p.Height - 50; }), Constraint.RelativeToParent((p) => { return p.Width - 30 - (p.Width/2); }), Constraint.Constant(40));

            DeclineButton = new Button()
            {
                Text = AppResources.Decline,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Generals.Palette.SyrenexAlert,
                BorderRadius = 0
            };

            DeclineButton.Clicked += DeclineButton_Clicked;

            // Starts 20 right of the accept button at the same width; with W 400 it spans x 210 to
            // 380, leaving a 20 margin on the right.
            rootLayout.Children.Add(DeclineButton, Constraint.RelativeToView(AcceptButton, (p,v) => { return v.X + v.Width + 20; }), Constraint.RelativeToView(AlertLayout, (p, v) => { return p.Height - 50; }), Constraint.RelativeToView(AcceptButton, (p, v) => { return v.Width; }), Constraint.Constant(40));

            // The scroll view holds the layout, so the content can scroll and has 10 of bottom
            // padding.
            ScrollView Scroll = new ScrollView()
            {
                Content = rootLayout,
                Padding = new Thickness(0, 0, 0, 10),
            };

            this.Content = Scroll;
        }
    }
}
