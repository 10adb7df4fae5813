/*
 * Shows the waiting screen after sign-in and reflects background task results in a banner. The
 * constructor first hands any trip carried in App.Args to SearchTripTask. It then builds the view,
 * subscribes to MessagingCenter results from SendCurrentLocation and SearchTrip, starts the trip
 * search and sets Settings.Active to "False". The subscriptions show or hide the banner according
 * to the message text. The toolbar's logout item returns to LoginPage, and leaving the page
 * cancels the trip search.
 */
using System;
using Xamarin.Forms;
using Syrenex.Controls;
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using Syrenex.Models;
using Syrenex.Helpers;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Syrenex.Dependencies;

namespace Syrenex.Pages
{
	/// <summary>
	/// Page to show the stand by message to the driver
	/// </summary>
	public class StandByPage : ContentPage
	{
		#region Attributes

		Xamarin.Forms.Button SimulateTripRequestButton;

		StackLayout AlertLayout;
		Label TitleAlertLabel;
		Label MessageAlertLabel;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Syrenex.Pages.StandByPage"/> class.
		/// </summary>
		public StandByPage()
		{
			// Both Args and its trip are checked, so the handler runs only when trip data is
			// present.
			if(Syrenex.App.Args != null && Syrenex.App.Args.trip != null)
			{
				App.SearchTripTask.NewTripHandler(App.Args);
			}

			InitializeComponents();
			Suscriptions();

			// The search is started after the subscriptions are registered, so results it
			// publishes reach the handlers below.
			App.SearchTripTask.Initializer();

			Syrenex.Helpers.Settings.Active = "False";
		}

		#endregion

		#region Controls Event Functions

		/// <summary>
		/// Suscriptions this instance.
		/// </summary>
		private async Task Suscriptions()
		{
			// Results are matched by exact string. "LocationWarning" and "ServerConnectionWarning"
			// show the banner, "Send" clears it, and any other text leaves the banner as it is.
			MessagingCenter.Subscribe<Syrenex.Helpers.SendCurrentLocation, string>(this, Generals.SendCurrentLocationResult, (sender, arg) =>
			{
				switch(arg)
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

			// The payload is a dictionary whose "message" entry must exist and hold a string for
			// the cast to succeed. Only the server warning is acted on.
			MessagingCenter.Subscribe<Syrenex.Helpers.SearchTrip, Dictionary<string, object>>(this, Generals.SearchTripResult, (sender, arg) =>
			{
				switch((string)arg["message"])
				{
					case "ServerConnectionWarning":
						ShowAlertMessage(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage);

						break;
				}
			});
		}

		/// <summary>
		/// Raises the logout button clicked event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Arguments</param>
		async void LogoutButton_Clicked(object sender, EventArgs e)
		{
			if (await Generals.Logout())
			{
				// A new LoginPage replaces the root page, and its constructor cancels location
				// sending.
				Application.Current.MainPage = new LoginPage();
			}
			else
			{
				// A failed logout keeps the driver on this page and reuses the connection warning
				// banner.
				ShowAlertMessage(AppResources.ServerConnectionWarningTitle, AppResources.ServerConnectionWarningMessage);
			}
		}

		/// <summary>
		/// Shows the alert message.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="message">Message.</param>
		void ShowAlertMessage(string title, string message)
		{
			TitleAlertLabel.Text = title;
			MessageAlertLabel.Text = message;

			// The banner stays visible until a "Send" result hides it, because it has no close
			// control of its own.
			AlertLayout.IsVisible = true;
		}

		/// <summary>
		/// Hides the alert message.
		/// </summary>
		void HideAlertMessage()
		{
			AlertLayout.IsVisible = false;
		}

		/// <summary>
		/// Ons the disappearing.
		/// </summary>
		protected override void OnDisappearing()
		{
			// Only the trip search is stopped here; location sending keeps running until LoginPage
			// cancels it.
			App.SearchTripTask.Cancel();
		}

		/// <summary>
		/// Initializes the components.
		/// </summary>
		public void InitializeComponents()
		{
			Title = "Syrenex Driver";

			var mainLayout = new RelativeLayout();

			var background = new BoxView()
			                  {
				BackgroundColor = Syrenex.Helpers.Generals.Palette.SyrenexStandByBackground
			};

			// The BoxView fills the whole parent and paints the background behind the other
			// children.
			mainLayout.Children.Add(background,
			                        Constraint.Constant(0),
			                        Constraint.Constant(0),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}), Constraint.RelativeToParent((parent) =>
			{
				return parent.Height;
			}));

			var standingBy = new Label()
			{
				Text = AppResources.StandingBy,
				XAlign = TextAlignment.Center,
                TextColor = Generals.Palette.SyrenexPrimary,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
			};

			mainLayout.Children.Add(standingBy,
			                        Constraint.Constant(20),
			                        Constraint.RelativeToParent((parent) =>
			{
                    // The label's top is 115 units above the vertical centre, so for an 800-tall
                    // parent it sits at y 285.
                    return (parent.Height / 2) - 100 - 15;
			}),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Width - 40;
			}), Constraint.Constant(30));

			ToolbarItem logoutItem = new ToolbarItem()
			{
				Text = AppResources.Logout
			};

			logoutItem.Clicked += LogoutButton_Clicked;
			ToolbarItems.Add(logoutItem);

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
				BackgroundColor = Syrenex.Helpers.Generals.Palette.SyrenexAlert,
				Padding = new Thickness(10, 10, 10, 10),
				Children = { TitleAlertLabel, MessageAlertLabel },
				IsVisible = false
			};

			// The banner spans the top edge at full width and 70 units high. Because it is added
			// last, it sits above the background and the label.
			mainLayout.Children.Add(AlertLayout,
			                        Constraint.Constant(0),
			                        Constraint.Constant(0),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Width;
			}),
			                        Constraint.Constant(70));

			Content = mainLayout;
		}

		#endregion
	}
}
