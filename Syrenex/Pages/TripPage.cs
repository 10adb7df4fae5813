/*
 * Shows the driver's active trip and lets the driver report its progress with codes. The
 * constructor builds the views, subscribes to location-send results and then fills the labels.
 * Every view is stacked through AddBelow, which places each one relative to the view added before
 * it. A code button sends its code through TripService; on success, codes 99 and 1011 replace the
 * app's main page. A failed send, or a warning from the location sender, shows the alert strip.
 */
using Syrenex.Models;
using System;
using Xamarin.Forms;
using Syrenex.Helpers;
using Syrenex.Services;
using Garledor;

namespace Syrenex.Pages
{
    /// <summary>
    /// The active trip: its details, the codes the driver sends to the company, and the passenger's
    /// phone. The driver stays busy while the page is shown.
    /// </summary>
    public class TripPage : ContentPage
    {
        public Trip CurrentTrip;
        Label AddressLabel;
        Label DetailsLabel;
        Label PhoneLabel;
        StackLayout AlertLayout;
        Label TitleAlertLabel;
        Label MessageAlertLabel;
        RelativeLayout rootLayout;
        /// <summary>
        /// This is the view placed most recently by AddBelow, and it is null until the first view
        /// is placed; the next view is positioned relative to it.
        /// </summary>
        View lastView;

        public TripPage(Trip trip)
        {
            CurrentTrip = trip;

            // InitializeComponents must run before LoadData, which sets Text on the labels it
            // creates; in the other order those labels would still be null.
            InitializeComponents();
            Suscriptions();
            LoadData();
        }

        private void Suscriptions()
        {
            // Each status string from the location sender maps onto the alert strip: the two
            // warnings show it with their own texts, "Send" hides it, and any other value is
            // ignored.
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

        void LoadData()
        {
            // A null pickup or phone becomes empty text, and a missing or empty note is replaced
            // by the NoDetailsTrip text.
            AddressLabel.Text = CurrentTrip.pickup == null ? string.Empty : CurrentTrip.pickup;
            // Example: pickup_at 14:05 on 3 March with no notes gives "14:05 03/03 - " followed by
            // the NoDetailsTrip text; the : and / follow the current culture's separators.
            DetailsLabel.Text = CurrentTrip.pickup_at.ToString("HH:mm dd/MM") + " - " + (!string.IsNullOrEmpty(CurrentTrip.notes) ? CurrentTrip.notes : AppResources.NoDetailsTrip);
            PhoneLabel.Text = CurrentTrip.phone == null ? string.Empty : CurrentTrip.phone;

            // MapsPage needs the pickup point, so the address opens the map only when there is one.
            if (CurrentTrip.geolocation != null)
            {
                var tap = new TapGestureRecognizer();
                // Each tap pushes a new MapsPage with the same trip.
                tap.Tapped += (sender, e) => Navigation.PushAsync(new MapsPage(CurrentTrip));
                AddressLabel.GestureRecognizers.Add(tap);
            }
        }

        /// <summary>
        /// A code is sent only after the driver confirms it. "No show" ends the trip on standby and
        /// "Finished" goes on to the rating of the trip.
        /// </summary>
        async void CodeButton_Clicked(object sender, EventArgs e)
        {
            // The unboxing cast below needs an int CommandParameter, which all four code buttons
            // get in InitializeComponents.
            Button button = (Button)sender;
            if (!await DisplayAlert(button.Text, AppResources.ConfirmationMessageText, AppResources.YES, AppResources.NO))
            {
                return;
            }

            int code = (int)button.CommandParameter;
            // The button is disabled while the request runs, so a second tap can't send the code
            // twice; it is enabled again once a response or null comes back.
            button.IsEnabled = false;
            Response response = await RESTService<TripService, Response>.Instance.SendCode(CurrentTrip.id, code);
            button.IsEnabled = true;
            // A null response and success false both count as a failure, and both show the server
            // warning.
            if (response != null && response.success)
            {
                await Generals.OKFeedbackButtonAnimation(button);
                // The colour marks the code as sent; a later failed send does not reset it.
                button.BackgroundColor = Generals.Palette.SyrenexCodeButtonOn;
                await DisplayAlert(AppResources.CodeSendTitle, AppResources.CodeSendMessage, AppResources.OK);

                // Codes 20 and 21 keep the driver on this page. 99 and 1011 replace the main page
                // outright, so this page and its navigation stack are left behind.
                if (code == 99)
                {
                    Application.Current.MainPage = new RatingPage(CurrentTrip);
                }
                else if (code == 1011)
                {
                    Application.Current.MainPage = Generals.CreateNavPage(new StandByPage());
                }
            }
            else
            {
                ShowAlertMessage(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage);
            }
        }

        async void ContactButton_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(AppResources.DialNumberTitle, AppResources.DialNumberMessage, AppResources.YES, AppResources.NO))
            {
                // The stored phone goes unchanged into a tel: URI, which the platform opens for
                // dialling.
                Device.OpenUri(new Uri("tel:" + CurrentTrip.phone));
            }
        }

        /// <summary>
        /// Used both by the location subscription and by failed code sends; the strip stays visible
        /// until a "Send" status hides it.
        /// </summary>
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

        /// <summary>
        /// Neither the trip search nor a push offers another trip while this page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            // Written again on every appearance, such as on return from MapsPage; nothing in this
            // page sets it back to "False".
            Helpers.Settings.Active = "True";
        }

        /// <summary>
        /// Each view is placed below the one added before it, 20 units in from each side.
        /// </summary>
        void AddBelow(View view, double gap, double height)
        {
            View above = lastView;
            // The top is the previous view's Y plus its height plus gap, or just gap for the first
            // view. Example: a previous view at Y 10 with height 30 and a gap of 10 puts this one
            // at Y 50. Width is the parent's width minus 40, and height is fixed.
            rootLayout.Children.Add(view, Constraint.Constant(20), above == null ? Constraint.Constant(gap) : Constraint.RelativeToView(above, (parent, v) => { return v.Y + v.Height + gap; }), Constraint.RelativeToParent((p) => { return p.Width - 40; }), Constraint.Constant(height));
            lastView = view;
        }

        /// <summary>
        /// The title is placed 10 below the previous view and the value label directly under it
        /// with no gap; the value label is returned so LoadData can set its text later.
        /// </summary>
        Label AddDescription(string text)
        {
            Label description = new Label()
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                TextColor = Generals.Palette.SyrenexWarning,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start
            };
            AddBelow(description, 10, 30);

            Label value = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Generals.Palette.SyrenexTitle,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start,
            };
            AddBelow(value, 0, 30);
            return value;
        }

        Button AddButton(string text, Color color, EventHandler clicked)
        {
            Button button = new Button()
            {
                Text = text,
                TextColor = Generals.Palette.SyrenexCodeButtonText,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = color,
                BorderRadius = 0
            };
            button.Clicked += clicked;
            AddBelow(button, 10, 40);
            return button;
        }

        public void InitializeComponents()
        {
            Title = AppResources.ActiveTrip;

            rootLayout = new RelativeLayout()
            {
                BackgroundColor = Color.White,
            };

            // The order of these calls is the order on screen: the three labelled values, the
            // alert strip, four code buttons and then the contact button.
            AddressLabel = AddDescription(AppResources.Address);
            DetailsLabel = AddDescription(AppResources.Details);
            PhoneLabel = AddDescription(AppResources.ContactPhoneNumber);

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
            AddBelow(AlertLayout, 10, 70);

            AddButton(AppResources.Code20, Generals.Palette.SyrenexCodeButtonOff, CodeButton_Clicked).CommandParameter = 20;
            AddButton(AppResources.Code21, Generals.Palette.SyrenexCodeButtonOff, CodeButton_Clicked).CommandParameter = 21;
            AddButton(AppResources.Code1011, Generals.Palette.SyrenexCodeButtonOff, CodeButton_Clicked).CommandParameter = 1011;
            AddButton(AppResources.Code99, Generals.Palette.SyrenexCodeButtonOff, CodeButton_Clicked).CommandParameter = 99;
            AddButton(AppResources.ContactPassenger, Generals.Palette.SyrenexPrimary, ContactButton_Clicked);

            // A scroll view wraps the layout so the stack can grow taller than the screen; the
            // bottom padding leaves 10 units after the last button.
            this.Content = new ScrollView()
            {
                Content = rootLayout,
                Padding = new Thickness(0, 0, 0, 10),
            };
        }
    }
}
