// Stand-in for MonkeyCache.SQLite (not served): Barrel, an expiring cache kept in a JSON file in the
// app's data folder. As upstream: Get returns data even when expired, IsExpired is true for a missing
// key, strings are stored as they are and other objects as JSON with their type names.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace MonkeyCache.SQLite
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn);
        T Get<T>(string key);
        bool IsExpired(string key);
        bool Exists(string key);
        void EmptyAll();
    }

    public class Barrel : IBarrel
    {
        private class Entry
        {
            public string Contents;
            public DateTime ExpirationDate;
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public static string ApplicationId { get; set; } = string.Empty;

        public static IBarrel Current { get; } = new Barrel();

        private JsonFileStore Store => new JsonFileStore($"barrel-{ApplicationId}.json");

        private Dictionary<string, Entry> Entries => Store.Read<Dictionary<string, Entry>>();

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry
            {
                Contents = data is string text ? text : JsonConvert.SerializeObject(data, settings),
                ExpirationDate = DateTime.UtcNow.Add(expireIn)
            };
            Store.Update<Dictionary<string, Entry>>(entries => entries[key] = entry);
        }

        public T Get<T>(string key)
        {
            if (!Entries.TryGetValue(key, out var entry)) return default;
            return typeof(T) == typeof(string) ? (T)(object)entry.Contents : JsonConvert.DeserializeObject<T>(entry.Contents, settings);
        }

        public bool IsExpired(string key) => !Entries.TryGetValue(key, out var entry) || entry.ExpirationDate < DateTime.UtcNow;

        public bool Exists(string key) => Entries.ContainsKey(key);

        public void EmptyAll() => Store.Write(new Dictionary<string, Entry>());
    }
}
