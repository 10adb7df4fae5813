/*
 * Shows the sign-in screen. The constructor stops the location sender and lays out a welcome
 * label, a caption, a text entry and a button in a relative layout. A tap on the button locks the
 * controls and sends a user whose Cab is the entry text to Generals.Login. On success it restarts
 * location sending and makes a navigation page holding StandByPage the app's root page. On failure
 * it alerts and unlocks the controls so the driver can retry.
 */
using System;
using Xamarin.Forms;
using Syrenex.Controls;
using Xamarin.Forms.Maps;
using Syrenex.Models;
using Syrenex.Helpers;
using System.Runtime.CompilerServices;

namespace Syrenex.Pages
{
	/// <summary>
	/// Login Page of the app
	/// </summary>
	public class LoginPage : ContentPage
	{
		#region Attributes

		/// <summary>
		/// Pin Entry
		/// </summary>
		Xamarin.Forms.Entry PinEntry;
		/// <summary>
		/// Login Button
		/// </summary>
		Xamarin.Forms.Button LoginButton;

		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Syrenex.Pages.LoginPage"/> class.
		/// </summary>
		public LoginPage()
		{
			// Location sending is halted while no one is signed in, and only the successful-login
			// path below restarts it.
			App.SendCurrentLocationTask.Cancel();

			InitializeComponents();
		}

		#endregion

		#region Controls Events Functions

		/// <summary>
		/// Raises the login button clicked event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments</param>
		async void LoginButton_Clicked(object sender, EventArgs e)
		{
			// The controls stay disabled during the login round trip so repeated taps cannot start
			// a second login.
			DisableControls();

			await Generals.AnimateButton((Xamarin.Forms.Button)sender);

			// The typed text is sent as the Cab value, with an empty Company.
			Models.User u = new Models.User() { Cab = PinEntry.Text, Company = string.Empty};

			//Call web service login
			if (await Generals.Login(u))
			{
				App.SendCurrentLocationTask.Initializer();
				// Replacing MainPage drops this page entirely, so there is no back navigation to
				// the login screen.
				Application.Current.MainPage = Generals.CreateNavPage(new StandByPage());
			}
			else
			{
				DisplayAlert(AppResources.AlertMessageTitle, AppResources.FailLoginMessage, AppResources.OK);

				// Only the failure path re-enables input; on success the page is discarded while
				// still locked.
				EnableControls();
			}
		}

		private void EnableControls()
		{
			PinEntry.IsEnabled = true;
			LoginButton.IsEnabled = true;
		}

		private void DisableControls()
		{
			PinEntry.IsEnabled = false;
			LoginButton.IsEnabled = false;
		}

		#endregion

		#region Components Functions

		/// <summary>
		/// Initializes the components.
		/// </summary>
		public void InitializeComponents()
		{
			var mainLayout = new RelativeLayout()
			{
				BackgroundColor = Syrenex.Helpers.Generals.Palette.SyrenexLoginBackground
			};

			var welcomeLabel = new Label()
			{
				Text = AppResources.WelcomeMessageText,
				TextColor = Color.White,
				YAlign = TextAlignment.Center,
				XAlign = TextAlignment.Center
			};

			// Each child is placed with x, y, width and height constraints, and the left offset of
			// 20 with width minus 40 leaves a 20-unit gutter on both sides. For a 360 by 800
			// parent this label sits at y 200 with width 320.
			mainLayout.Children.Add(welcomeLabel,
			                        Constraint.Constant(20),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Height / 2 - 200;
			}),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Width - 40;
			}), Constraint.Constant(30));

			var companyLabel = new Label()
			{
				Text = AppResources.CompanyCode,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				YAlign = TextAlignment.Center,
				XAlign = TextAlignment.Start
			};

			// The caption is anchored 40 units below the bottom of the welcome label, so it
			// follows that label when the parent size changes.
			mainLayout.Children.Add(companyLabel,
			                        Constraint.Constant(20),
			                        Constraint.RelativeToView(welcomeLabel, 
			                        (parent, sibling) => { return sibling.Y + sibling.Height + 40; }),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Width - 40;
			}), Constraint.Constant(30));

			PinEntry = new Syrenex.Controls.FlatEntry()
			{
				BackgroundColor = Color.White,
				Opacity = .8,
				TextColor = Color.Gray
			};

			// An offset of 0 places the entry flush under the caption.
			mainLayout.Children.Add(PinEntry,
			                        Constraint.Constant(20),
			                        Constraint.RelativeToView(companyLabel,
			                        (parent, sibling) => { return sibling.Y + sibling.Height + 0; }),
			                        Constraint.RelativeToParent((parent) =>
			{
				return parent.Width - 40;
			}), Constraint.Constant(40));

			LoginButton = new Xamarin.Forms.Button()
			{
				Text = AppResources.Login,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Generals.Palette.SyrenexPrimary,
				BorderRadius = 0
			};

			LoginButton.Clicked += LoginButton_Clicked;

			// The button follows the entry with a 20-unit gap, which completes the vertical chain
			// of welcome, caption, entry and button.
			mainLayout.Children.Add(LoginButton,
			                       Constraint.Constant(20),
			                       Constraint.RelativeToView(PinEntry,
			                       (parent, sibling) => { return sibling.Y + sibling.Height + 20; }),
			                       Constraint.RelativeToParent((parent) =>
			{
				return parent.Width - 40;
			}), Constraint.Constant(40));

			// Wrapping the layout in a ScrollView lets the chain scroll when it does not fit.
			Content = new ScrollView { Content = mainLayout };
		}

		#endregion
	}
}
