/*
 * Draws a rating as a horizontal row of five images, each switched between an active and an
 * inactive source. Each setter of RateValue and of both icon resources redraws every star, so they
 * can be set in any order.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syrenex.Controls
{
    /// <summary>
    /// Five stars; when editable, a tap on star n sets RateValue to n.
    /// </summary>
    public class RatingView : StackLayout
    {
        readonly List<Image> stars = new List<Image>();
        string iconActiveResource;
        string iconDeactiveResource;
        int rateValue;

        public RatingView()
        {
            Orientation = StackOrientation.Horizontal;
            for (int i = 1; i <= 5; i++)
            {
                // A copy is made on each pass so that each tap handler captures its own value from
                // 1 to 5, not the one loop variable that ends at 6.
                int value = i;
                var star = new Image { Aspect = Aspect.AspectFit };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    if (IsEditable)
                        RateValue = value;
                };
                star.GestureRecognizers.Add(tap);
                stars.Add(star);
                Children.Add(star);
            }
        }

        public bool IsEditable { get; set; }

        public string IconActiveResource
        {
            get { return iconActiveResource; }
            set { iconActiveResource = value; UpdateStars(); }
        }

        public string IconDeactiveResource
        {
            get { return iconDeactiveResource; }
            set { iconDeactiveResource = value; UpdateStars(); }
        }

        public int RateValue
        {
            get { return rateValue; }
            set { rateValue = value; UpdateStars(); }
        }

        void UpdateStars()
        {
            // Stars whose index is below rateValue take the active icon. With rateValue 3, stars 0
            // to 2 are active and 3 and 4 inactive; 0 or less shows none active, and 5 or more
            // shows all.
            for (int i = 0; i < stars.Count; i++)
                stars[i].Source = i < rateValue ? iconActiveResource : iconDeactiveResource;
        }
    }
}
