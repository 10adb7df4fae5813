// Stand-in for the Parse push SDK, which no registry serves: the installation the app registers,
// and the push event. Pushes come from the device's "push" command (ParsePush.Receive).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Parse
{
    public static class ParseClient
    {
        public static string ApplicationId { get; private set; }

        public static void Initialize(string applicationId, string dotnetKey)
        {
            ApplicationId = applicationId;
        }
    }

    public class ParseInstallation
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static ParseInstallation CurrentInstallation { get; } = new ParseInstallation();

        public object this[string key]
        {
            // Unset keys give null here, whereas the Parse SDK throws KeyNotFoundException.
            get { return values.TryGetValue(key, out var value) ? value : null; }
            set { values[key] = value; }
        }

        /// <summary>
        /// Only writes the values to the console; the SDK saves the installation on the Parse
        /// server.
        /// </summary>
        public Task SaveAsync()
        {
            Console.WriteLine("[device] push installation saved " + JsonConvert.SerializeObject(values));
            return Task.CompletedTask;
        }
    }

    public class ParsePushNotificationEventArgs : EventArgs
    {
        public ParsePushNotificationEventArgs(IDictionary<string, object> payload)
        {
            Payload = payload;
        }

        public IDictionary<string, object> Payload { get; }
    }

    public static class ParsePush
    {
        public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

        /// <summary>A push that reached this installation.</summary>
        public static void Receive(IDictionary<string, object> payload)
        {
            ParsePushNotificationReceived?.Invoke(null, new ParsePushNotificationEventArgs(payload));
        }
    }
}
