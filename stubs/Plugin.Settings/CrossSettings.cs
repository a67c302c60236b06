// Stand-in for Xam.Plugins.Settings (not served): the key/value store behind Helpers.Settings, kept
// in a JSON file in the app's data folder so that it outlives a run.
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Essentials;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    /// <summary>
    /// Every fileName argument is ignored, so all values share settings.json; the plug-in uses
    /// fileName to choose a separate preferences store.
    /// </summary>
    public class SettingsImplementation : ISettings
    {
        private readonly JsonFileStore store = new JsonFileStore("settings.json");

        private T Get<T>(string key, T defaultValue) =>
            store.Read<Dictionary<string, string>>().TryGetValue(key, out var v) ? (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        private bool Set(string key, object value)
        {
            store.Update<Dictionary<string, string>>(values => values[key] = Convert.ToString(value, CultureInfo.InvariantCulture));
            return true;
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue);
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value);

        public void Remove(string key, string fileName = null) => store.Update<Dictionary<string, string>>(values => values.Remove(key));

        public void Clear(string fileName = null) => store.Write(new Dictionary<string, string>());

        public bool Contains(string key, string fileName = null) => store.Read<Dictionary<string, string>>().ContainsKey(key);
    }
}
