/*
 * Builds an end-of-trip screen in code where the user enters the fare charged and a star rating,
 * then reports both to the trip service. The constructors store the trip and build the controls.
 * The send button's handler checks the inputs, parses the fare and calls the service with the trip
 * id. On success it clears cached trips, marks the session inactive and replaces the app's main
 * page with a standby page. Failures show alerts and leave this page open.
 */
using System;

using Xamarin;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Garledor;

using Syrenex.Models;
using Syrenex.Services;
using Syrenex.Helpers;
using static Syrenex.Helpers.Generals;
using Syrenex.Controls;


using System.Runtime.CompilerServices;

using Syrenex.Pages;

using Syrenex.Dependencies;


namespace Syrenex
{
    public class RatingPage : ContentPage
    {

        private Image topImage;
        private Label ReportedFareLabel;
        private FlatEntry ReportedFareEntry;
        private Label ratingLabel;
        private RatingView tripRating;
        private Button sendButton;

        public Trip CurrentTrip;

        public RatingPage(Trip trip)
        {
            CurrentTrip = trip;
            InitializeComponents();
        }

        /// <summary>
        /// Converts the dictionary to a Trip through a JSON object, so its keys must match Trip's
        /// serialized names, then hands off to the Trip constructor.
        /// </summary>
        public RatingPage(System.Collections.Generic.Dictionary<string, object> data) : this(Newtonsoft.Json.Linq.JObject.FromObject(data).ToObject<Trip>()) { }

        private void InitializeComponents()
        {
            RelativeLayout relativeContainer = new RelativeLayout();


            topImage = new Image { Source = "ic_order_taxi.png", Aspect = Aspect.AspectFit };
            // The image is a 150-unit square centered horizontally and raised 120 above center; a
            // 400×800 parent gives x=125, y=205.
            relativeContainer.Children.Add(topImage, Constraint.RelativeToParent((parent) => (parent.Width / 2) - 75), Constraint.RelativeToParent((parent) => (parent.Height / 2) - 75 - 120), Constraint.Constant(150), Constraint.Constant(150));


            ReportedFareLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Entry)), Text = AppResources.ReportedFare, TextColor = Palette.SyrenexTitle, HorizontalTextAlignment = TextAlignment.Center };
            // Each following view sits 10 units below the bottom of the one before it, so the
            // column moves together if the image moves.
            relativeContainer.Children.Add(ReportedFareLabel, Constraint.Constant(0), Constraint.RelativeToView(topImage, (parent, view) => view.Y + view.Height + 10), Constraint.RelativeToParent((parent) => parent.Width), Constraint.Constant(30));
            

            ReportedFareEntry = new FlatEntry {BackgroundColor = Color.White };
            // The entry covers the middle half of the width: it starts at 25% and is 50% wide.
            relativeContainer.Children.Add(ReportedFareEntry, Constraint.RelativeToParent((parent) => parent.Width * 0.25), Constraint.RelativeToView(ReportedFareLabel, (parent, view) => view.Y + view.Height + 10), Constraint.RelativeToParent((parent) => parent.Width * 0.50), Constraint.Constant(60));


            
            ratingLabel = new Label
            {
                Text = "Califique al cliente",
                TextColor = Palette.SyrenexTitle,
                FontSize = 14,
                XAlign = TextAlignment.Center
            };
            relativeContainer.Children.Add(ratingLabel, Constraint.Constant(0), Constraint.RelativeToView(ReportedFareEntry, (parent, view) => view.Y + view.Height + 10), Constraint.RelativeToParent((parent) => parent.Width), Constraint.Constant(18));


            tripRating = new RatingView { IsEditable = true, IconActiveResource = "ic_star_favon.png", IconDeactiveResource = "ic_star_favoff.png" };
            relativeContainer.Children.Add(tripRating, Constraint.RelativeToParent((parent) => parent.Width * 0.25), Constraint.RelativeToView(ratingLabel, (parent, view) => view.Y + view.Height + 10), Constraint.RelativeToParent((parent) => parent.Width * 0.50), Constraint.Constant(60));


            sendButton = new Button
            {
                Text = "Enviar",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Palette.SyrenexCodeButtonText,
                BackgroundColor = Palette.SyrenexCodeButtonOn,
                BorderRadius = 0
            };
            // The button is anchored 108 units above the parent's bottom with 5% side margins,
            // independent of the column above.
            relativeContainer.Children.Add(sendButton, Constraint.RelativeToParent((parent) => parent.Width*.05), Constraint.RelativeToParent((parent) => parent.Height - 108), Constraint.RelativeToParent((parent) => parent.Width * .9), Constraint.Constant(44));
            sendButton.Clicked += SendRate;

            Content = relativeContainer;
        }


        async void SendRate(object sender, EventArgs e)
        {
            // A RateValue of 0 means no star is selected; this check runs before the fare check,
            // so its alert appears first.
            if (tripRating.RateValue == 0)
            {
                // The alert is not awaited, so the handler returns at once.
                DisplayAlert("Syrenex", "Por favor seleccione el nivel de satisfacción", "Aceptar");
                return;
            }

            if (String.IsNullOrEmpty(ReportedFareEntry.Text))
            {
                DisplayAlert("Syrenex", "Por favor ingrese el monto a cobrar", "Aceptar");
                return;
            }

            try
            {
                // Non-numeric text makes float.Parse throw, which shows the invalid-fare alert in
                // the catch block; exceptions from the service call end up there too.
                float reportedFare = float.Parse(ReportedFareEntry.Text);
                int rating = tripRating.RateValue;

                var response = await Garledor.RESTService<TripService, Response>.Instance.ClientDropped(CurrentTrip.id, reportedFare, rating);

                // A null response or a false success flag shows the connection warning and keeps
                // the page so the user can resend.
                if (response != null && response.success)
                {
                    var cache = DependencyService.Get<ICache>();
                    // Cached trips are removed before the active flag is cleared and the page is
                    // switched.
                    await cache.RemoveObjects<Trip>();
                    Settings.Active = "False";
                    // Setting MainPage replaces this page and its navigation stack with a new
                    // navigation page rooted at the standby page.
                    Application.Current.MainPage = Generals.CreateNavPage(new StandByPage());
                }
                else
                {
                    DisplayAlert(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage, AppResources.OK);
                }

            }
            catch (Exception)
            {
                DisplayAlert(AppResources.AlertMessageTitle, AppResources.NotValidReportedFareMessage, AppResources.OK);
            }        
        }
    }
}
