// Stand-in for Xamarin.Essentials: the device side of the phone. Preferences are kept in a JSON file
// under the app's data folder; what the phone would open is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's data folder: CHATPOINTX_DATA when set, else the user's local application data.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("CHATPOINTX_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ChatPointX");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    /// <summary>A dictionary of string keys kept in one JSON file in the app's data folder.</summary>
    public class JsonFileStore
    {
        private static readonly object fileLock = new object();
        private readonly string fileName;

        public JsonFileStore(string fileName) => this.fileName = fileName;

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

        public T Read<T>() where T : new()
        {
            lock (fileLock) return File.Exists(FilePath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath)) ?? new T() : new T();
        }

        public void Write<T>(T data)
        {
            // Written beside the file and moved over it, so a process that stops mid-write leaves the old file whole.
            lock (fileLock)
            {
                File.WriteAllText(FilePath + ".tmp", JsonConvert.SerializeObject(data));
                File.Move(FilePath + ".tmp", FilePath, true);
            }
        }

        /// <summary>Reads the data, changes it and writes it back, with no other change in between.</summary>
        public void Update<T>(Action<T> change) where T : new()
        {
            lock (fileLock)
            {
                var data = Read<T>();
                change(data);
                Write(data);
            }
        }
    }

    public static class Preferences
    {
        private static readonly JsonFileStore store = new JsonFileStore("preferences.json");

        public static string Get(string key, string defaultValue) => store.Read<Dictionary<string, string>>().TryGetValue(key, out var v) ? v : defaultValue;

        public static void Set(string key, string value) => store.Update<Dictionary<string, string>>(values => values[key] = value);
    }

    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string name;

        private DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");

        public static bool operator ==(DeviceIdiom a, DeviceIdiom b) => a.name == b.name;
        public static bool operator !=(DeviceIdiom a, DeviceIdiom b) => a.name != b.name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && other == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name;
    }

    /// <summary>The stand-in device: an Android phone.</summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static string Manufacturer => "Stand-in";
        public static string Model => "Console Phone";
    }

    /// <summary>The stand-in phone's screen: 1080 x 2340 pixels at density 3 (360 x 780 units).</summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class AppInfo
    {
        public static string PackageName => "com.chatpointx.android";
    }

    /// <summary>The phone's clipboard: what the app copies is held (and printed) for a later paste.</summary>
    public static class Clipboard
    {
        private static string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task<string> GetTextAsync() => Task.FromResult(text);

        public static Task SetTextAsync(string value)
        {
            text = value;
            Console.WriteLine($"[clipboard] {value}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>What the phone would hand to another app.</summary>
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] {uri}");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            Console.WriteLine($"[browser] {uri}");
            return Task.FromResult(true);
        }

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => OpenAsync(uri.ToString(), launchMode);
    }
}
