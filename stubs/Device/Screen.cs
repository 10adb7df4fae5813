// Stand-in for the phone's screen: the page in front read as text, with whatever can be tapped or
// typed into numbered. Read it on the main thread.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AndroidHost;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;

namespace Syrenex.Device
{
    public class Screen
    {
        readonly StringBuilder text = new StringBuilder();

        /// <summary>The numbered things, number n at index n - 1.</summary>
        public List<object> Targets { get; } = new List<object>();

        public string Text => text.ToString();

        public static Screen Read()
        {
            var screen = new Screen();
            var page = Platform.CurrentPage;
            if (!Host.InFront || page == null)
            {
                screen.text.AppendLine("== home screen ==");
            }
            else
            {
                screen.text.AppendLine("== " + page.Title + " ==");
                foreach (var item in page.ToolbarItems)
                    screen.Add(item, "toolbar " + item.Text);
                screen.Walk(page);
            }
            foreach (var notification in Host.Notifications.Values)
                screen.text.AppendLine("notification: " + notification.Title + " - " + notification.Text);
            foreach (var alert in Platform.Alerts)
                screen.text.AppendLine("alert: " + alert.Title + ": " + alert.Message + "  buttons: " + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)));
            return screen;
        }

        void Add(object target, string line)
        {
            Targets.Add(target);
            text.AppendLine("[" + Targets.Count + "] " + line);
        }

        void Line(View view, string line)
        {
            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Add(view, line);
            else
                text.AppendLine("    " + line);
        }

        void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Button button:
                    Add(button, "<" + button.Text + ">" + (button.IsEnabled ? string.Empty : " (disabled)"));
                    return;
                case Entry entry:
                    Add(entry, "[" + entry.Text + "]" + (string.IsNullOrEmpty(entry.Placeholder) ? string.Empty : " (" + entry.Placeholder + ")"));
                    return;
                case Label label when !string.IsNullOrEmpty(label.Text):
                    Line(label, label.Text);
                    break;
                case Image image:
                    Line(image, "image " + (image.Source as FileImageSource)?.File);
                    break;
                case Map map:
                    text.AppendLine("    map");
                    foreach (var pin in map.Pins)
                        Add(pin, "pin " + pin.Label + " - " + pin.Address);
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child);
        }

        /// <summary>A tap on number n, as a finger does it.</summary>
        public string Tap(int n)
        {
            switch (Targets[n - 1])
            {
                case Button button when !button.IsEnabled:
                    return "the button is disabled";
                case Button button:
                    // Only Clicked and the button's command are raised here, where a finger on an
                    // Android button also raises Pressed and Released.
                    button.SendClicked();
                    break;
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    break;
                case Pin pin:
                    pin.SendTap();
                    break;
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.SendTapped(view);
                    break;
            }
            return null;
        }

        public string Type(int n, string value)
        {
            if (!(Targets[n - 1] is Entry entry))
                return "not an entry";
            // The whole value is set at once, so TextChanged fires once and Completed never fires,
            // where typing on Android changes the text one key at a time.
            entry.Text = value;
            return null;
        }
    }
}
