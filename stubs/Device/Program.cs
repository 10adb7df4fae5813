// Stand-in for the phone: starts the app as Android does on the Android stand-in, shows the screen
// as text after each command and whenever it changes, and takes the commands on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using AndroidHost;
using Newtonsoft.Json;
using Syrenex.Device;
using Xamarin.Forms.Platform.Android;

const string usage = "commands: tap N | type N TEXT | answer BUTTON | back | home | open | gps LAT LNG | gps off | phone NUMBER | push JSON | notification | wait SECONDS | screen | quit";
var data = args.Length == 2 && args[0] == "--data" ? args[1] : ".device";
Environment.SetEnvironmentVariable("SYRENEX_DEVICE_DATA", Path.GetFullPath(data));

Screen screen = null;
string shown = null;
var gate = new object();

void Print(bool always)
{
    lock (gate)
    {
        var next = Host.Looper.Invoke(Screen.Read);
        if (!always && next.Text == shown)
            return;
        screen = next;
        shown = next.Text;
        Console.Write(shown);
        Console.Out.Flush();
    }
}

void Settle()
{
    var until = DateTime.UtcNow.AddSeconds(10);
    while (!Host.Looper.Idle && DateTime.UtcNow < until)
        Thread.Sleep(50);
}

string Run(string[] words, string line)
{
    switch (words[0])
    {
        case "tap": return Host.Looper.Invoke(() => screen.Tap(int.Parse(words[1])));
        case "type": return Host.Looper.Invoke(() => screen.Type(int.Parse(words[1]), line.Substring(line.IndexOf(words[1], 4) + words[1].Length).Trim()));
        case "answer": Host.Looper.Invoke(() => Platform.Answer(line.Substring(6).Trim())); return null;
        case "back": Host.Back(); return null;
        case "home": Host.Home(); return null;
        case "open": Host.Open(); return null;
        case "gps" when words[1] == "off": Host.Gps = null; return null;
        case "gps": Host.Gps = new Android.Locations.Location(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture)); return null;
        case "phone": Host.PhoneNumber = words[1]; return null;
        case "push": Host.Looper.Invoke(() => Parse.ParsePush.Receive(JsonConvert.DeserializeObject<Dictionary<string, object>>(line.Substring(4)))); return null;
        case "notification": Host.TapNotification(); return null;
        case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture))); return null;
        case "screen": return null;
        default: return usage;
    }
}

Host.Boot(typeof(Syrenex.Droid.MainActivity).Assembly);
Settle();
Print(true);
new Thread(() =>
{
    while (true)
    {
        Thread.Sleep(500);
        if (Host.Looper.Idle)
            Print(false);
    }
}) { IsBackground = true }.Start();

string input;
while ((input = Console.ReadLine()) != null)
{
    var line = input.Trim();
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (words[0] == "quit")
        break;
    Console.WriteLine("> " + line);
    try
    {
        var message = Run(words, line);
        if (message != null)
            Console.WriteLine(message);
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException || e is JsonException)
    {
        Console.WriteLine("cannot: " + e.Message + "\n" + usage);
    }
    Settle();
    Print(true);
}
Host.Looper.Quit();
