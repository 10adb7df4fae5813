/*
 * A cab-request screen: a full-size map with a bottom panel (modeLayout) that switches among three
 * modes. View mode has a request button, request mode takes a pickup address, and waiting mode
 * shows a spinner and later the driver's details with call and cancel buttons. Each mode has an
 * Initialize method that swaps in a fresh panel and points the control fields at its controls, an
 * Appear animation and a Disappear animation, so Appear and Disappear must only run after the
 * matching Initialize. The handlers chain the modes: request, select address, create trip, poll
 * until a cab is assigned, then cancel or trip end back to view mode. currentTrip and modeLayout
 * are the state these steps share.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BindableMapTest.Controls;
using BindableMapTest.Extensions;
using BindableMapTest.Models.Tools;
using Garledor;
using Garledor.Dependencies;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Syrenex.Helpers;
using Syrenex.Models;
using Syrenex.Pages;
using Syrenex.Services;
using Location = BindableMapTest.Models.Tools.Location;

namespace Syrenex
{
	public class MapPage : ContentPage
	{
		/// <summary>
		/// Trip being tracked. SelectAddress creates it with only an Id, and PollTrip replaces it
		/// with server replies. CallDriver and CancelCab read its Id, and nothing here clears it
		/// when the page returns to view mode.
		/// </summary>
		TripResponse currentTrip;

		/// <summary>
		/// Root container holding the map and the current mode panel; it is the scroll view's
		/// content.
		/// </summary>
		RelativeLayout layout;

		/// <summary>
		/// Current bottom panel. Each Initialize*Mode removes the old one and assigns a new
		/// instance, which PollTimer relies on to notice that its waiting panel is gone.
		/// </summary>
		RelativeLayout modeLayout;

		ExtendedMap cabsMap;

		/// <summary>
		/// User pin last placed by SetUserLocation, kept so the next call can remove it before
		/// adding a new one.
		/// </summary>
		Pin userPin;

		ToolbarItem focusButton;

		ScrollView scrollView;

		/// <summary>
		/// These control fields always refer to the controls of the most recently built panel of
		/// their mode.
		/// </summary>
		Label addressLabel;
		Entry addressEntry;
		Button continueButton;

		Button requestButton;
		Label etaLabel;

		ActivityIndicator loadingIndicator;
		Label loadingLabel;

		Image driverImage;
		Label driverLavel;
		Label tagLabel;
		Label timeLabel;
		Label arrivalLabel;
		Button callButton;
		Button cancelButton;

		/// <summary>
		/// InitializeComponents must run first, because InitializeViewMode adds to layout and its
		/// LoadCabs uses cabsMap.
		/// </summary>
		public MapPage()
		{
			Title = "Syrenex";

			InitializeComponents();

			InitializeViewMode();

			// Trip-end notices arrive as messages sent with the Application as sender under
			// Settings.TripEndKey, carrying a data dictionary.
			MessagingCenter.Subscribe<Xamarin.Forms.Application, Dictionary<string,object>> (this, Settings.TripEndKey, TripEnded);
		}

		/// <summary>
		/// Toolbar Clicked handler; it only adapts the event signature to the Task-returning
		/// overload below.
		/// </summary>
		async void SetUserLocation (object sender, EventArgs e)
		{
			await SetUserLocation ();
		}

		/// <summary>
		/// The new view panel is not passed through ViewModeAppear, so it appears at its laid-out
		/// position. Replacing modeLayout also makes a running PollTimer stop on its next tick.
		/// </summary>
		void TripEnded (Application app, Dictionary<string,object> data)
		{
			Navigation.PushModalAsync (new RatingPage (data));

			InitializeViewMode ();
		}

		/// <summary>
		/// A phone number must be stored under Settings.PhoneKey before request mode opens, because
		/// SelectAddress casts that property to string. If none is stored and the device reports
		/// none, the verification page opens and the user has to tap again afterwards.
		/// </summary>
		async void RequestCab(object sender, EventArgs e) {

			if (!Application.Current.Properties.ContainsKey (Settings.PhoneKey)) {
				
				var number = DependencyService.Get<IToolsService> (DependencyFetchTarget.GlobalInstance).GetPhoneNumber ();
				if (string.IsNullOrEmpty (number)) {

					await Navigation.PushModalAsync (new VerificationPage ());
					return;
				} else {
					
					// The number is saved and then persisted, so later launches skip this lookup.
					Application.Current.Properties.Add (Settings.PhoneKey, number);
					await Application.Current.SavePropertiesAsync ();
				}            
			}

			// The old panel is animated out before InitializeRequestMode replaces modeLayout,
			// since ViewModeDisappear animates whatever modeLayout points to.
			await ViewModeDisappear();
			InitializeRequestMode();
			await RequestModeAppear();

		}

		void EntryFocused(object sender, FocusEventArgs e){

			// The scroll is started without awaiting it, so focus handling isn't held up by the
			// animation.
			scrollView.ScrollToAsync ((View)sender, ScrollToPosition.Center, true).ConfigureAwait (false);
		}

		async void SelectAddress(object sender, EventArgs e) {

			// An empty or null entry stops here with an alert and no request is sent.
			if (string.IsNullOrEmpty (addressEntry.Text)) {

				await DisplayAlert ("Syrenex", "Por favor ingrese una dirección válida", "Aceptar");
				return;
			} 

			var button = (Button)sender;
			// The button stays disabled while the trip is created, so repeated taps can't create a
			// second trip. It is re-enabled only on failure, because on success its panel is
			// replaced.
			button.IsEnabled = false;

			var response = await RESTService<SyrenexService,Cab>.Instance.CreateTrip ((string)Application.Current.Properties[Settings.PhoneKey], addressEntry.Text);

			if (response == null || (response != null && !response.Success)) {
				
				// A null response gets a generic retry message; a reply with Success false shows
				// the server's own Error text.
				string message = (response != null)? response.Error : "Por favor intente nuevamente en unos minutos";
				await DisplayAlert ("Syrenex", message, "Aceptar");
				button.IsEnabled = true;
				return;
			}

			// Only the Id is known at this point; driver and pickup details come later from
			// PollTrip.
			currentTrip = new TripResponse ();
			currentTrip.Id = response.Trip;

			await RequestModeDissapear ();
			InitializeWaitingMode ();
			await WaitingModeAppear ();

			// Polling starts after InitializeWaitingMode, so PollTimer captures the waiting panel
			// as the one whose removal ends polling.
			PollTimer (currentTrip.Id);
		}

		void PollTimer (string id)
		{
			// Runs every 5 seconds on the UI timer. Returning false stops it, once a polled trip
			// reports Assigned or once the waiting panel it polls for has been replaced (cancel,
			// trip end). If GetTrip returns null, polling goes on. Each tick starts PollTrip
			// without awaiting it.
			var panel = modeLayout;
			Device.StartTimer (TimeSpan.FromSeconds (5), () => {

				// The stop check runs before each poll, so at most one extra GetTrip call runs
				// after cancellation, and only if one was already in flight.
				if (modeLayout != panel || (currentTrip != null && currentTrip.Assigned)) {
					return false;
				}

				PollTrip (id).ConfigureAwait (false);

				return true;
			});
		}

		async Task PollTrip (string id)
		{
			// This replaces currentTrip with whatever the server returns; with no reply the trip
			// built in SelectAddress stays. The Id used by CallDriver and CancelCab then comes
			// from this response rather than from the one built in SelectAddress.
			currentTrip = await RESTService<SyrenexService,Cab>.Instance.GetTrip (id) ?? currentTrip;

			// Swaps the spinner group for the driver group. The cancel button stays visible in
			// both phases, and WaitingModeAppear already faded the hidden views to full opacity,
			// so they show at once.
			if (currentTrip != null && currentTrip.Assigned) {

				loadingIndicator.IsVisible = false;
				loadingLabel.IsVisible = false;
				driverImage.IsVisible = true;
				driverLavel.IsVisible = true;
				tagLabel.IsVisible = true;
				timeLabel.IsVisible = true;
				arrivalLabel.IsVisible = true;
				callButton.IsVisible = true;

				driverLavel.Text = currentTrip.Cab.Description;
				tagLabel.Text = currentTrip.Cab.Tag;
				arrivalLabel.Text = currentTrip.PickupAt;
				driverImage.Source = currentTrip.Cab.DriverPicture;
			}
		}

		/// <summary>
		/// The button is disabled for the duration of the request and re-enabled whichever message
		/// is shown; false from the service means the call request failed.
		/// </summary>
		async void CallDriver(object sender, EventArgs e){

			var button = (Button)sender;

			button.IsEnabled = false;
			bool response = await RESTService<SyrenexService,Cab>.Instance.CallDriver (currentTrip.Id);

			string message = (response)?  "El conductor se comunicará con ud en breve": "Por favor intente nuevamente en unos minutos";
			await DisplayAlert ("Syrenex", message, "Aceptar");
			button.IsEnabled = true;
		}

		/// <summary>
		/// On failure the page stays in waiting mode with the button re-enabled. On success it
		/// animates the waiting panel out, rebuilds view mode, animates it in and recenters on the
		/// user.
		/// </summary>
		async void CancelCab(object sender, EventArgs e){


			var button = (Button)sender;
			button.IsEnabled = false;

			var response = await RESTService<SyrenexService,Cab>.Instance.CancelTrip (currentTrip.Id);

			if (response == null || (response != null && !response.Success)) {

				string message = (response != null)? response.Error : "Por favor intente nuevamente en unos minutos";
				await DisplayAlert ("Syrenex", message, "Aceptar");
				button.IsEnabled = true;
				return;
			}

			await WaitingModeDissapear();
			// Replacing modeLayout here is also what ends the PollTimer loop for the cancelled
			// trip.
			InitializeViewMode();
			await ViewModeAppear();
			await SetUserLocation();

		}

		void InitializeComponents () {

			// An icon-only toolbar button that recenters the map on the user.
			focusButton = new ToolbarItem ();
			focusButton.Text = string.Empty;
			focusButton.Icon = "ic_focus.png";
			focusButton.Clicked += SetUserLocation;
			ToolbarItems.Add (focusButton);

			layout = new RelativeLayout ();

			// The map starts centered on Settings.DefaultLocation with a 5-mile radius until a
			// user location is loaded.
			var mapSpan = MapSpan.FromCenterAndRadius (new Position (Settings.DefaultLocation.Latitude, Settings.DefaultLocation.Longitude), Distance.FromMiles (5));

			cabsMap = new ExtendedMap (mapSpan) { 
				HasScrollEnabled = true,
				HasZoomEnabled = true,
				MapType = MapType.Street,
			};

			// Pinned at (0,0) and sized to the parent, the map fills the layout, and mode panels
			// are laid over its bottom edge.
			layout.Children.Add (cabsMap,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Height;
				})
			);

			scrollView = new ScrollView {
				Content = layout,
			};

			Content = scrollView;
		}

		/// <summary>
		/// The location arrives as a dictionary. A missing "Latitude" or "Longitude" key leaves
		/// that coordinate at 0.0, because TryGetValue writes the default value on failure.
		/// </summary>
		async Task SetUserLocation() {

			var location = await Xamarin.Forms.DependencyService.Get<Garledor.Dependencies.IToolsService> (DependencyFetchTarget.GlobalInstance).GetUserLocation ();

			var latitude = 0.0;
			var longitude = 0.0;
			location.TryGetValue ("Latitude", out latitude);
			location.TryGetValue ("Longitude", out longitude);

			// The map zooms to a 3-mile radius around the user, tighter than the initial 5 miles.
			cabsMap.MoveToRegion (MapSpan.FromCenterAndRadius (new Position (latitude, longitude), Distance.FromMiles (3)));

			// The previous user pin is removed first so repeated recentering leaves a single "Me"
			// pin in Pins.
			if (this.userPin != null && cabsMap.Pins.Contains (this.userPin)) {
				cabsMap.Pins.Remove (this.userPin);
			}

			var item = new ExtendedPin {
				Name = "Me",
				Details = string.Empty,
				Location = new Location (latitude, longitude),
				PinIcon = "ic_mark"
			};
			// The same marker goes into two collections: the ExtendedPin into Items and its
			// converted Pin into Pins, which is what the next call looks up to remove.
			userPin = item.AsPin ();

			cabsMap.Items.Add (item);
			cabsMap.Pins.Add (userPin);

		}

		void InitializeRequestMode() {

			if (this.modeLayout != null && layout.Children.Contains (modeLayout)) {
				layout.Children.Remove (this.modeLayout);

			}

			// The request panel is 160 high: label at y 10 (25 high), entry 10 below at 45 (50
			// high), and button 10 below at 105 (44 high), ending at 149.
			this.modeLayout = new RelativeLayout {
				BackgroundColor = Color.White.MultiplyAlpha(0.6),
				AnchorX = 0.5,
				AnchorY = 0.5
			};

			this.addressLabel = new Label {
				Text = "¿Dónde lo recogemos?",
				TextColor = Settings.Color5,
				FontSize = 15,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center
			};
			this.modeLayout.Children.Add (addressLabel,
				Constraint.Constant (0),
				Constraint.Constant (10),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (25)
			);

			this.addressEntry = new Entry {
				Placeholder = "Cargando su dirección...",
				BackgroundColor = Device.OnPlatform (Color.White, Color.Silver, Color.White),
				TextColor = Settings.Color5
			};
			this.modeLayout.Children.Add (addressEntry,
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.05;
				}),
				Constraint.RelativeToView (this.addressLabel, (parent, view) => {
					return view.Y + view.Height + 10;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.9;
				}),
				Constraint.Constant (50)
			);

			this.continueButton = new Button {
				Text = "Continuar",
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Settings.Color5,
				BackgroundColor = Settings.Color3,
				BorderRadius = 0
			};
			this.modeLayout.Children.Add (this.continueButton,
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.05;
				}),
				Constraint.RelativeToView (this.addressEntry, (parent, view) => {
					return view.Y + view.Height + 10;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.9;
				}),
				Constraint.Constant (44)
			);


			// Same value on every platform, so the panel is 160 high everywhere.
			var height = Device.OnPlatform (160, 160, 160);
			layout.Children.Add (modeLayout,
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					// Anchors the panel to the bottom; with a parent 600 high the panel starts at
					// y 440 and ends at 600.
					return parent.Height - (height);
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (height)
			);

			continueButton.Clicked += SelectAddress;
			addressEntry.Focused += EntryFocused;

			// Not awaited, so the entry shows its placeholder until a nearby address arrives.
			LoadAddres().ConfigureAwait (false);
		}

		/// <summary>
		/// Looks up places near the device location and writes the first one's formatted address
		/// into the entry on the main thread. That replaces any text already in the entry; with no
		/// places, the entry is left untouched.
		/// </summary>
		async Task LoadAddres() {
			
			var location = await Xamarin.Forms.DependencyService.Get<Garledor.Dependencies.IToolsService> (DependencyFetchTarget.GlobalInstance).GetUserLocation ();

			var latitude = 0.0;
			var longitude = 0.0;
			location.TryGetValue ("Latitude", out latitude);
			location.TryGetValue ("Longitude", out longitude);

			var places = await RESTService<GoogleMapsService, object>.Instance.GetNearbyPlaces (latitude, longitude);

			Device.BeginInvokeOnMainThread (() => {

				if (places != null && places.Count > 0)
					this.addressEntry.Text = places [0].FormattedAddress;
			});
		}

		/// <summary>
		/// The panel starts shifted down by its own height with its controls transparent. It slides
		/// up over 438 ms, then fades in each control in turn, 438 + 3 × 250 = 1188 ms in all.
		/// </summary>
		async Task RequestModeAppear() {
			modeLayout.TranslationY = modeLayout.Height;
			addressLabel.Opacity = 0;
			addressEntry.Opacity = 0;
			continueButton.Opacity = 0;
			await modeLayout.TranslateTo (0, 0, 438 );
			await addressLabel.FadeTo (1, 250);
			await addressEntry.FadeTo (1, 250);
			await continueButton.FadeTo (1, 250);
		}

		/// <summary>
		/// Reverses RequestModeAppear: the controls fade out one by one, then the panel slides down
		/// by its height.
		/// </summary>
		async Task RequestModeDissapear() {

			await addressLabel.FadeTo (0, 250);
			await addressEntry.FadeTo (0, 250);
			await continueButton.FadeTo (0, 250);
			await modeLayout.TranslateTo (0, modeLayout.Height, 438 );

		}

		void InitializeViewMode() {

			if (this.modeLayout != null && layout.Children.Contains (modeLayout)) {
				layout.Children.Remove (this.modeLayout);
			}

			// The view panel is 80 high; the request button sits at y 18 (44 high) and the ETA
			// label starts 5 below it at y 67.
			this.modeLayout = new RelativeLayout {
				BackgroundColor = Color.White.MultiplyAlpha(0.8),
				AnchorX = 0.5,
				AnchorY = 0.5
			};

			this.requestButton = new Button {
				Text = "Pedir Syrenex",
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Settings.Color5,
				BackgroundColor = Settings.Color3,
				BorderRadius = 0
			};
			this.modeLayout.Children.Add (this.requestButton,
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.05;
				}),
				Constraint.Constant (18),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.9;
				}),
				Constraint.Constant (44)
			);

			this.etaLabel = new Label {
				Text = string.Empty,
				TextColor = Settings.Color5,
				FontSize = 12,
				XAlign = TextAlignment.Center
			};
			this.modeLayout.Children.Add (this.etaLabel,
				Constraint.Constant (0),
				Constraint.RelativeToView (this.requestButton, (parent, view) => {
					return view.Y + view.Height + 5;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (16)
			);

			layout.Children.Add (modeLayout,
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					// Bottom-anchored like the other panels: y = parent height − 80.
					return parent.Height - 80;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (80)
			);
				
			requestButton.Clicked += RequestCab;

			// Not awaited; cab pins appear whenever ReadAll returns.
			LoadCabs().ConfigureAwait (false);
		}

		async Task LoadCabs() {

			var cabs = await RESTService<SyrenexService,Cab>.Instance.ReadAll ();

			// The pins are updated on the main thread before recentering. SetUserLocation's Task
			// is not awaited, so this lambda returns before the user pin is placed.
			Device.BeginInvokeOnMainThread (() => {

				cabsMap.UpdatePins (cabs);
				SetUserLocation();
			});

		}

		/// <summary>
		/// Same slide-up-then-fade pattern as request mode, with a 250 ms slide.
		/// </summary>
		async Task ViewModeAppear() {
			modeLayout.TranslationY = modeLayout.Height;
			requestButton.Opacity = 0;
			etaLabel.Opacity = 0;
			await modeLayout.TranslateTo (0, 0, 250 );
			await requestButton.FadeTo (1, 250);
			await etaLabel.FadeTo (1, 250);
		}

		async Task ViewModeDisappear() {
			await requestButton.FadeTo (0, 250);
			await etaLabel.FadeTo (0, 250);
			await modeLayout.TranslateTo (0, modeLayout.Height, 250 );
		}

		/// <summary>
		/// The waiting panel (230 high) holds two groups in the same area: a spinner with a label,
		/// and the driver rows. WaitingModeAppear hides the driver rows and PollTrip swaps them in
		/// once a cab is assigned.
		/// </summary>
		void InitializeWaitingMode() {

			if (this.modeLayout != null && layout.Children.Contains (modeLayout)) {
				layout.Children.Remove (this.modeLayout);
			}

			this.modeLayout = new RelativeLayout {
				BackgroundColor = Color.White.MultiplyAlpha(0.6),
				AnchorX = 0.5,
				AnchorY = 0.5
			};

			this.loadingIndicator = new ActivityIndicator {
				IsRunning =  true,
				Color = Settings.Color5
			};

			this.modeLayout.Children.Add (loadingIndicator,
				Constraint.RelativeToParent ((parent) => {
					return (parent.Width / 2)-40;
				}),
				Constraint.RelativeToParent ((parent) => {
					// With a 230-high panel the spinner sits at y 35, and the label 5 below it at
					// y 100.
					return (parent.Height / 2)-80;
				}),
				Constraint.Constant (60),
				Constraint.Constant (60)
			);

			this.loadingLabel = new Label {
				Text = "Espere mientras buscamos el Syrenex más cercano",
				TextColor = Settings.Color5,
				FontSize = 14,
				XAlign = TextAlignment.Center,
				YAlign = TextAlignment.Center
			};
			this.modeLayout.Children.Add (loadingLabel,
				Constraint.RelativeToParent ((parent) => {
					return parent.Width *  0.2;
				}),
				Constraint.RelativeToView (this.loadingIndicator, (parent, view) => {
					return view.Y + view.Height + 5;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width *  0.6;
				}),
				Constraint.Constant (40)
			);


			this.driverImage = new Image {
				Source = "user.png",
				Aspect = Aspect.AspectFill
			};

			this.modeLayout.Children.Add (driverImage,
				Constraint.RelativeToParent ((parent) => {
					return (parent.Width / 2)-60;
				}),
				Constraint.Constant (10),
				Constraint.Constant (50),
				Constraint.Constant (50)
			);

			this.driverLavel = new Label {
				Text = "---",
				TextColor = Settings.Color5,
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				YAlign = TextAlignment.Center
			};
			this.modeLayout.Children.Add (driverLavel,
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return view.X + view.Width + 10;
				}),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return view.Y;
				}),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					// Labels take the width right of the image minus a 10 right margin. For width
					// 360 the image spans 120–170, the labels start at 180 and are 170 wide,
					// ending at 350.
					return parent.Width - (view.X + view.Width + 10 + 10);
				}),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					// Each label is half the image height (25), so the name row is at y 10 and the
					// tag row at y 35.
					return view.Height/2;
				})
			);

			this.tagLabel = new Label {
				Text = "TAG: ---",
				TextColor = Settings.Color5,
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				YAlign = TextAlignment.Center
			};
			this.modeLayout.Children.Add (tagLabel,
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return view.X + view.Width + 10;
				}),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return view.Y + (view.Height/2);
				}),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return parent.Width - (view.X + view.Width + 10 + 10);
				}),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return view.Height/2;
				})
			);

			this.timeLabel = new Label {
				Text = "Hora aproximada de llegada",
				TextColor = Settings.Color5,
				FontSize = 14,
				XAlign = TextAlignment.Center
			};
			// The rows stack below the image: time label at y 70, arrival at 98, call at 130 and
			// cancel at 180, which ends at 220 inside the 230-high panel.
			this.modeLayout.Children.Add (timeLabel,
				Constraint.Constant (0),
				Constraint.RelativeToView (this.driverImage, (parent, view) => {
					return view.Y + view.Height + 10;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (18)
			);

			this.arrivalLabel = new Label {
				Text = "---",
				TextColor = Settings.Color5,
				FontSize = 18,
				XAlign = TextAlignment.Center
			};
			this.modeLayout.Children.Add (arrivalLabel,
				Constraint.Constant (0),
				Constraint.RelativeToView (this.timeLabel, (parent, view) => {
					return view.Y + view.Height + 10;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (22)
			);

			this.callButton = new Button {
				Text = "Llamar a conductor",
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Settings.Color5,
				BackgroundColor = Settings.Color3,
				BorderRadius = 0
			};
			this.modeLayout.Children.Add (this.callButton,
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.1;
				}),
				Constraint.RelativeToView (this.arrivalLabel, (parent, view) => {
					return view.Y + view.Height + 10;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.8;
				}),
				Constraint.Constant (40)
			);

			this.cancelButton = new Button {
				Text = "Cancelar",
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Settings.Color5,
				BackgroundColor = Settings.Color3,
				BorderRadius = 0
			};
			this.modeLayout.Children.Add (this.cancelButton,
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.1;
				}),
				Constraint.RelativeToView (this.callButton, (parent, view) => {
					return view.Y + view.Height + 10;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width * 0.8;
				}),
				Constraint.Constant (40)
			);


			layout.Children.Add (modeLayout,
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => {
					return parent.Height - 230;
				}),
				Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				Constraint.Constant (230)
			);

			callButton.Clicked += CallDriver;
			cancelButton.Clicked += CancelCab;

			LoadCab ().ConfigureAwait (false);
		}

		async Task LoadCab() {

		}

		/// <summary>
		/// The driver group is hidden but still faded to full opacity together with the visible
		/// views, so PollTrip only has to flip IsVisible. The panel slides up over 560 ms before
		/// the fades start.
		/// </summary>
		async Task WaitingModeAppear() {
			driverImage.IsVisible = false;
			driverLavel.IsVisible = false;
			tagLabel.IsVisible = false;
			timeLabel.IsVisible = false;
			arrivalLabel.IsVisible = false;
			callButton.IsVisible = false;
			modeLayout.TranslationY = modeLayout.Height;

			loadingIndicator.Opacity = 0;
			loadingLabel.Opacity = 0;
			driverImage.Opacity = 0;
			driverLavel.Opacity = 0;
			tagLabel.Opacity = 0;
			timeLabel.Opacity = 0;
			arrivalLabel.Opacity = 0;
			callButton.Opacity = 0;
			cancelButton.Opacity = 0;

			await modeLayout.TranslateTo (0, 0, 560 );
			await loadingIndicator.FadeTo (1, 250);
			await loadingLabel.FadeTo (1, 250);
			await driverImage.FadeTo (1, 250);
			await driverLavel.FadeTo (1, 250);
			await tagLabel.FadeTo (1, 250);
			await timeLabel.FadeTo (1, 250);
			await arrivalLabel.FadeTo (1, 250);
			await callButton.FadeTo (1, 250);
			await cancelButton.FadeTo (1, 250);
		}

		/// <summary>
		/// Fades the driver group and the cancel button, then slides the panel down by its own
		/// height over 560 ms.
		/// </summary>
		async Task WaitingModeDissapear() {
			await driverImage.FadeTo (0, 250);
			await driverLavel.FadeTo (0, 250);
			await tagLabel.FadeTo (0, 250);
			await timeLabel.FadeTo (0, 250);
			await arrivalLabel.FadeTo (0, 250);
			await callButton.FadeTo (0, 250);
			await cancelButton.FadeTo (0, 250);

			await modeLayout.TranslateTo (0, modeLayout.Height, 560 );
		}


	}
}
