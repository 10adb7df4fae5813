// Stand-in for Plugin.Settings (Xam.Plugins.Settings), which no registry serves: a key-value store
// kept as JSON in the file settings.json of the device's data folder (SYRENEX_DEVICE_DATA).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object gate = new object();

        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("SYRENEX_DEVICE_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "syrenex-device");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "settings.json");
            }
        }

        static Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// The fileName argument is ignored, so every key shares settings.json; the plugin uses it
        /// to choose a separate preferences file.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (gate)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }
        }
    }
}
