/*
 * Builds a page that shows one trip's pickup on a map, with the pickup address and details beneath
 * it. The constructor stores the trip and builds the controls and layout. It then fills them from
 * the trip, and this order matters because the map and labels read CurrentTrip. The map and the
 * four labels sit in a RelativeLayout. Each label row is positioned from the bottom edge of the
 * view above it, and the whole layout is wrapped in a ScrollView.
 */
namespace Syrenex.Pages
{
    using Syrenex.Helpers;
    using Syrenex.Models;
    using System;
    using System.Threading.Tasks;

    using Xamarin.Forms;
    using Xamarin.Forms.Maps;

    public class MapsPage : ContentPage
    {
        public bool TimerStopper;

        public int LocationErrorsCounter;

        public int ServerConnetionErrorsCounter;

        Label DetailsLabel;
        Label AddressLabel;
        Map map;

        public Trip CurrentTrip;

        public MapsPage(Trip trip)
        {
            this.CurrentTrip = trip;
            InitializeComponents();
            // LoadData contains no await, so it runs to completion synchronously inside the
            // constructor.
            LoadData().ConfigureAwait(false);
        }

        public async Task LoadData()
        {
            // A null pickup becomes an empty string, which also serves as the pin's label.
            this.AddressLabel.Text = this.CurrentTrip.pickup == null ? string.Empty : this.CurrentTrip.pickup;
            // For example, a trip picked up at 14:05 on 23 July with the notes "Gate B" shows
            // "14:05 23/07 - Gate B". Null or empty notes show AppResources.NoDetailsTrip instead.
            this.DetailsLabel.Text = this.CurrentTrip.pickup_at.ToString("HH:mm dd/MM") + " - " + (string.IsNullOrEmpty(this.CurrentTrip.notes) ? AppResources.NoDetailsTrip : this.CurrentTrip.notes);
            // We insert the locations in the map
            this.map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(this.CurrentTrip.geolocation.latitude, this.CurrentTrip.geolocation.longitude), Distance.FromMiles(0.3)));
            // The pin reuses the label texts set just above, so these steps must stay after them.
            var pin1location = new Position(this.CurrentTrip.geolocation.latitude, this.CurrentTrip.geolocation.longitude);
            var pin1 = new Pin { Type = PinType.Place, Position = pin1location, Label = this.AddressLabel.Text, Address = this.DetailsLabel.Text };
            this.map.Pins.Add(pin1);
        }

        public void InitializeComponents() {
            RelativeLayout canvasView = new RelativeLayout()
            {
                BackgroundColor = Color.FromHex("#FFFFFF")
            };
            // The map starts centred on the trip location with a 0.3 mile radius, the same region
            // LoadData moves to again.
            this.map = new Map(MapSpan.FromCenterAndRadius(new Position(this.CurrentTrip.geolocation.latitude, this.CurrentTrip.geolocation.longitude), Distance.FromMiles(0.3)))
            {
                IsShowingUser = true,
                HeightRequest = 100,
                WidthRequest = 960,
                VerticalOptions = LayoutOptions.FillAndExpand            
            };
            

            // The map spans the full width and leaves 140 units at the bottom for the text rows.
            canvasView.Children.Add(this.map,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.RelativeToParent((parent) =>
                                    {
                                        return parent.Width;
                                    }),
                                    Constraint.RelativeToParent((parent) =>
                                    {
                                        // The 140 units equal the four 30-unit rows plus the two
                                        // 10-unit gaps. For example, with a parent height of 800
                                        // the map is 660 tall, the address title sits at 670, the
                                        // address at 700, the details title at 740 and the details
                                        // at 770. The details row therefore ends exactly at 800.
                                        return parent.Height - 140;
                                    })
                                    );

            Label AddressLabelTitle = new Label
            {
                Text = AppResources.Address,
                FontAttributes = FontAttributes.Bold,
                TextColor = Generals.Palette.SyrenexWarning,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start
            };
            
            canvasView.Children.Add(AddressLabelTitle,
                                    Constraint.Constant(20),
                                    Constraint.RelativeToView(this.map, ((parent, view) =>
                                    {
                                        // The 10-unit gap separates the address title from the
                                        // map.
                                        return view.Y + view.Height + 10;
                                    })),
                                    Constraint.RelativeToParent((parent) =>
                                    {
                                        return parent.Width - 40;
                                    }),
                                    Constraint.Constant(30)
                                    );

            this.AddressLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Generals.Palette.SyrenexTitle,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start                
            };
                       
            
            canvasView.Children.Add(this.AddressLabel,
                                    Constraint.Constant(20),
                                    Constraint.RelativeToView(AddressLabelTitle, ((parent, view) =>
                                    {
                                        // There is no gap here, so the address value sits directly
                                        // under its title.
                                        return view.Y + view.Height;
                                    })),
                                    Constraint.RelativeToParent((parent) =>
                                    {
                                        return parent.Width - 40;
                                    }),
                                    Constraint.Constant(30)
                                    );

            Label DetailsLabelTitle = new Label
            {
                Text = AppResources.Details,
                FontAttributes = FontAttributes.Bold,
                TextColor = Generals.Palette.SyrenexWarning,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start
            };

            canvasView.Children.Add(DetailsLabelTitle,
                                    Constraint.Constant(20),
                                    Constraint.RelativeToView(this.AddressLabel, ((parent, view) =>
                                    {
                                        // A 10-unit gap separates the details group from the
                                        // address group.
                                        return view.Y + view.Height + 10;
                                    })),
                                    Constraint.RelativeToParent((parent) =>
                                    {
                                        return parent.Width - 40;
                                    }),
                                    Constraint.Constant(30)
                                    );

            this.DetailsLabel = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Generals.Palette.SyrenexTitle,
                YAlign = TextAlignment.Center,
                XAlign = TextAlignment.Start
            };


            canvasView.Children.Add(this.DetailsLabel,
                                    Constraint.Constant(20),
                                    Constraint.RelativeToView(DetailsLabelTitle, ((parent, view) =>
                                    {
                                        // The details value sits directly under its title, and its
                                        // 30-unit row completes the 140 units kept below the map.
                                        return view.Y + view.Height;
                                    })),
                                    Constraint.RelativeToParent((parent) =>
                                    {
                                        return parent.Width - 40;
                                    }),
                                    Constraint.Constant(30)
                                    );
            this.Content = new ScrollView()
            {
                Content = canvasView
            };


        }

        
    }
}
